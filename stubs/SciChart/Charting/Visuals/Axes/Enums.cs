// Stand-in for SciChart.Charting.Visuals.Axes enums (not served): when an axis fits its range to the
// data (AutoRange) and on which side it stands (AxisAlignment); the values 009 uses.
namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange
    {
        Auto,
        Always,
        Never
    }

    public enum AxisAlignment
    {
        Left,
        Right,
        Bottom
    }
}
