using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using System.Windows;
using System.Windows.Documents;

namespace Obtanix.ToolKitWpf.ToolDesigner.ComponentAlignment
{
    // when comparing two components, this aligner detects
    // if the sides of two components are aligned and adds
    // an adorner that indicates that they are aligned
    internal class TopSnapAligner : ComponentSnapAligner
    {
        public TopSnapAligner(FrameworkElement aligningElement,
                                 FrameworkElement stationaryElement, SnapMode snapMode)
            : base(aligningElement, stationaryElement, snapMode)
        {
        }

        protected override void AddAdorner(AdornerLayer adornerLayer,
                                           FrameworkElement adornedElement,
                                           Rect aligningBounds,
                                           Rect stationaryBounds)
        {
            // find the two adorner endpoint locations
            if (aligningBounds.Equals(Rect.Empty) == false &&
                stationaryBounds.Equals(Rect.Empty) == false)
            {
                // When either bounds is empty the points are not recomputed and the earlier Y is
                // tested below.
                CalculateAdornerPoints(aligningBounds, stationaryBounds);
            }

            // as we are adding the adorners one at a time, we need to see if they are to be used and
            // since the locations of the adorners need to be updated so use their X and Y coordinates
            if (CurrentSnapInfo.Instance.IsAdornerNeeded(AdornerPoint1.Y) && SnappingDisabled == false)
            {
                // One adorner is added per call, and only when the Y is reported as needed and
                // snapping is on.
                adornerLayer.Add(new AlignmentAdorner(adornedElement, AdornerPoint1, AdornerPoint2));
            }
        }

        /// <summary>
        /// The guide runs along the stationary top, from the leftmost left to the rightmost right,
        /// e.g. lefts 20 and 50 with rights 80 and 120 give x 20 to x 120.
        /// </summary>
        protected override void CalculateAdornerPoints(Rect aligningBounds, Rect stationaryBounds)
        {
            // calculate the endpoints of the adorner
            AdornerPoint1 = new Point((stationaryBounds.Left < aligningBounds.Left) ? stationaryBounds.Left : aligningBounds.Left,
                                      stationaryBounds.Top);
            AdornerPoint2 = new Point((stationaryBounds.Right > aligningBounds.Right) ? stationaryBounds.Right : aligningBounds.Right,
                                      stationaryBounds.Top);
        }
    }
}
