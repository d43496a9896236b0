// Stand-in for SciChart.Charting.Visuals (not served): how far the user has zoomed a surface.
namespace SciChart.Charting.Visuals
{
    public enum ZoomStates
    {
        AtExtents,
        UserZooming,
        UnzoomedX,
        UserZoomedX
    }
}
