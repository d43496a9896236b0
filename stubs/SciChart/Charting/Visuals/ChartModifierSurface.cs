// Stand-in for SciChart's chart modifier surface (not served): the canvas over the plot area on which
// modifiers and annotations work; 009 reads its size and bounds.
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    public interface IChartModifierSurface : IHitTestable
    {
    }

    public class ChartModifierSurface : Canvas, IChartModifierSurface
    {
        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            return HitTestableBounds.GetBounds(this, relativeTo);
        }
    }
}
