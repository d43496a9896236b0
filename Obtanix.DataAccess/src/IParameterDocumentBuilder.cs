namespace Obtanix.DataAccess
{
    /// <summary>Builds the parameter document of a connected session, for the tool device it is bound to.</summary>
    public partial interface IParameterDocumentBuilder
    {
        IParameterDocument CreateParameterDocument(ISession session, ToolDeviceToSidSpecificationsMap toolDeviceToSpecificationsMap);
    }
}
