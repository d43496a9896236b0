namespace Obtanix.DataAccess
{
    public partial class ToolDeviceToSidSpecificationsMaps
    {
        /// <summary>The map at the position (the order the devices were added in).</summary>
        public ToolDeviceToSidSpecificationsMap this[int index] => _maps[index];
    }
}
