// Stand-in for SciChart.Charting (not served): the direction a modifier zooms, pans or drags in.
namespace SciChart.Charting
{
    public enum XyDirection
    {
        XDirection,
        YDirection,
        XYDirection
    }
}
