// Stand-in for SciChart's IHitTestable (not served): an element of a chart whose bounds can be taken
// relative to another (009's modifiers and annotations measure against the modifier surface).
using System.Windows;
using System.Windows.Media;

namespace SciChart.Charting.Visuals
{
    public interface IHitTestable
    {
        double ActualWidth { get; }

        double ActualHeight { get; }

        Rect GetBoundsRelativeTo(IHitTestable relativeTo);
    }

    internal static class HitTestableBounds
    {
        /// <summary>The element's own rectangle, moved into the coordinates of relativeTo when both are in one visual tree.</summary>
        internal static Rect GetBounds(FrameworkElement element, IHitTestable relativeTo)
        {
            var bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            if (relativeTo is Visual other && !ReferenceEquals(other, element) && element.FindCommonVisualAncestor(other) != null)
            {
                return element.TransformToVisual(other).TransformBounds(bounds);
            }
            return bounds;
        }

        internal static Point GetPoint(Point point, FrameworkElement from, IHitTestable relativeTo)
        {
            if (relativeTo is Visual other && !ReferenceEquals(other, from) && from.FindCommonVisualAncestor(other) != null)
            {
                return from.TransformToVisual(other).Transform(point);
            }
            return point;
        }
    }
}
