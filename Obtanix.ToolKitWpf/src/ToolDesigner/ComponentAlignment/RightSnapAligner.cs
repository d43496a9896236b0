using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using System.Windows;
using System.Windows.Documents;

namespace Obtanix.ToolKitWpf.ToolDesigner.ComponentAlignment
{
    // when comparing two components, this aligner detects
    // if the sides of two components are aligned and adds
    // an adorner that indicates that they are aligned
    internal class RightSnapAligner : ComponentSnapAligner
    {
        /// <summary>
        /// The stationary element is the one whose edge defines where the guide is drawn; the
        /// aligning element only widens its span.
        /// </summary>
        public RightSnapAligner(FrameworkElement aligningElement,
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
                // When either bounds is empty the points keep their earlier values, so the check
                // below tests the last computed X.
                CalculateAdornerPoints(aligningBounds, stationaryBounds);
            }

            // as we are adding the adorners one at a time, we need to see if they are to be used and
            // since the locations of the adorners need to be updated so use their X and Y coordinates
            if (CurrentSnapInfo.Instance.IsAdornerNeeded(AdornerPoint1.X) && SnappingDisabled == false)
            {
                adornerLayer.Add(new AlignmentAdorner(adornedElement, AdornerPoint1, AdornerPoint2));
            }
        }

        /// <summary>
        /// The guide spans from the higher top to the lower bottom of the two bounds, e.g. tops 10
        /// and 40 with bottoms 60 and 90 give a line from y 10 to y 90.
        /// </summary>
        protected override void CalculateAdornerPoints(Rect aligningBounds, Rect stationaryBounds)
        {
            // calculate the endpoints of the adorner
            var alignmentAdornerThickness = ((double)Application.Current.FindResource("AlignmentAdornerThickness"));

            // The line is shifted left by the resource thickness so it sits inside the right edge;
            // the resource must be a double or the cast throws.
            AdornerPoint1 = new Point(stationaryBounds.Right - alignmentAdornerThickness, 
                                      (stationaryBounds.Top < aligningBounds.Top) ? stationaryBounds.Top : aligningBounds.Top);
            AdornerPoint2 = new Point(stationaryBounds.Right - alignmentAdornerThickness, 
                                      (stationaryBounds.Bottom > aligningBounds.Bottom) ? stationaryBounds.Bottom: aligningBounds.Bottom);
        }
    }
}
