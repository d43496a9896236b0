// Stand-in for ActiproSoftware.Windows.Controls.Grids.PropertyData.PropertyRefreshReason (not served):
// why a property model is refreshed; 009 passes Structure and default(PropertyRefreshReason).
namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    public enum PropertyRefreshReason
    {
        Value,
        Structure
    }
}
