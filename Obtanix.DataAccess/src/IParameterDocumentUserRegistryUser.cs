namespace Obtanix.DataAccess
{
    /// <summary>An object that registers itself (or its parts) with a ParameterDocumentUserRegistry.</summary>
    public partial interface IParameterDocumentUserRegistryUser
    {
        void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider);

        void Unregister(ParameterDocumentUserRegistry registry);
    }
}
