// Stand-in for SciChart.Core.Extensions (not served): the bounds helper 009's TrendChartView uses to
// find where its toolbar lies inside the toolbar grid.
using System.Windows;
using System.Windows.Media;

namespace SciChart.Core.Extensions
{
    public static class FrameworkElementExtensions
    {
        /// <summary>The element's rectangle in the coordinates of <paramref name="relativeTo"/>; null when the two share no visual tree.</summary>
        public static Rect? GetBoundsRelativeTo(this FrameworkElement element, Visual relativeTo)
        {
            if (element == null || relativeTo == null || element.FindCommonVisualAncestor(relativeTo) == null)
            {
                return null;
            }

            return element.TransformToVisual(relativeTo).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        }
    }
}
