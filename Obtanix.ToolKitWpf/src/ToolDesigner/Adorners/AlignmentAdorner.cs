/*
 * Draws a dashed line between two points in the adorned element's coordinates to show that a
 * selected component lines up with another one. The constructor stores both endpoints and reads
 * the line's color, thickness and dash style from resources once, and OnRender builds a pen from
 * them each time it draws. The automation peer gets the same endpoints plus the thickness so UI
 * Automation can report where the line lies. Hit testing is turned off, so the line does not take
 * mouse input from the elements under it.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Media;

using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Renders a line from a selected ToolComponentView to a second ToolComponentView for
    /// the purpose of indicating that the two controls share the same boundaries (edge,
    /// center horizontal, or center vertical).
    /// </summary>
    internal class AlignmentAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentAdorner"/> class.
        /// </summary>
        internal AlignmentAdorner(FrameworkElement adornedElement, Point otherElementAdornerPoint, Point selectedElementAdornerPoint)
            : base(adornedElement)
        {
            this.IsHitTestVisible = false;

            _otherElementAdornerPoint = otherElementAdornerPoint;
            _selectedElementAdornerPoint = selectedElementAdornerPoint;

            // FindResource throws when a key cannot be found, and each cast needs the resource to
            // hold exactly that type, so all three keys must resolve before the adorner can be
            // built.
            _color = (Color)FindResource(ColorResourceKey);
            _thickness = (double)FindResource(ThicknessResourceKey);
            _dashStyle = (DashStyle)FindResource(DashStyleResourceKey);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns AlignmentAdornerAutomationPeer for this instance.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The peer uses the thickness to give its bounding rectangle some size when the line
            // is purely horizontal or vertical and one side of the rectangle between the points
            // would be zero.
            return new AlignmentAdornerAutomationPeer(this,
				                                      _otherElementAdornerPoint,
				                                      _selectedElementAdornerPoint,
				                                      (double)FindResource(ThicknessResourceKey));
        }

        /// <summary>
        /// Causes the adorner to render some content.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(new SolidColorBrush(_color), _thickness) { DashStyle = _dashStyle };
            double halfPenWidth = pen.Thickness / 2;

            GuidelineSet guidelines = new GuidelineSet();
            // Guidelines snap drawing to device pixels; with thickness 1 and an endpoint X of 10,
            // the guideline sits at 10.5 so the line covers one whole pixel column rather than
            // blurring across two.
            guidelines.GuidelinesX.Add(_otherElementAdornerPoint.X + halfPenWidth);
            guidelines.GuidelinesY.Add(_otherElementAdornerPoint.Y + halfPenWidth);
            guidelines.GuidelinesX.Add(_selectedElementAdornerPoint.X + halfPenWidth);
            guidelines.GuidelinesY.Add(_selectedElementAdornerPoint.Y + halfPenWidth);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawLine(pen, _otherElementAdornerPoint, _selectedElementAdornerPoint);
            drawingContext.Pop();

            base.OnRender(drawingContext);
        }

        #endregion

        #region Private Constants

        private const string ThicknessResourceKey = "AlignmentAdornerThickness";
        private const string ColorResourceKey = "AlignmentAdornerColor";
        private const string DashStyleResourceKey = "AlignmentAdornerDashStyle";

        #endregion

        #region Private Data

        private readonly Point _otherElementAdornerPoint;
        private readonly Point _selectedElementAdornerPoint;
        private Color _color;
        private double _thickness;
        private DashStyle _dashStyle;

        #endregion
    }
}
