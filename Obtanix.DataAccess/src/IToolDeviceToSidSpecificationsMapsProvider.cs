namespace Obtanix.DataAccess
{
    /// <summary>Offers the devices of the open tool (a tool document, as a design service).</summary>
    public partial interface IToolDeviceToSidSpecificationsMapsProvider
    {
        ToolDeviceToSidSpecificationsMaps ToolDeviceToSidSpecificationsMaps { get; }
    }
}
