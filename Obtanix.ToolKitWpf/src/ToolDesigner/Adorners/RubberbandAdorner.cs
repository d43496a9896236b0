/*
 * Draws a dashed selection rectangle over the adorned element while the user drags out a
 * rubberband. The constructor fixes the drag start and reads the pen's color, thickness and dash
 * style from resources. Each SetEndPoint call recomputes the rectangle and schedules a redraw, and
 * ContainsAnyPartOf lets callers test item bounds against it. An automation peer reports the same
 * rectangle as its bounding box.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    public class RubberbandAdorner : Adorner
    {
        /// <summary>
        /// The constructor looks these keys up with FindResource; each resource must exist and hold
        /// a value of the type it is cast to (Color, double, DashStyle), or construction throws.
        /// </summary>
        const string ThicknessResourceKey   = "RubberbandAdornerThickness";
        const string ColorResourceKey       = "RubberbandAdornerColor";
        const string DashStyleResourceKey   = "RubberbandAdornerDashStyle";

        public RubberbandAdorner
        (
            FrameworkElement adornedElement,
            Point?           dragStartPoint
        )
            : base(adornedElement)
        {
            // Start and end begin equal, so the first rectangle has zero width and height and sits
            // at the start point.
            _startPoint = dragStartPoint;
            _endPoint   = dragStartPoint;
            _rubberband = new Rect();
            _color       = (Color)     FindResource(ColorResourceKey);
            _thickness   = (double)    FindResource(ThicknessResourceKey);
            _dashStyle   = (DashStyle) FindResource(DashStyleResourceKey);
            UpdateRubberband();
        }
        

        /// <summary>
        /// The start point stays fixed, so the rectangle stretches between it and this point in
        /// whichever direction the drag goes.
        /// </summary>
        public void SetEndPoint(Point? endDragPoint)
        {
            _endPoint = endDragPoint;
            UpdateRubberband();
            InvalidateVisual();
        }


        /// <summary>
        /// Returns true if this adorner's rubberband contains
        /// or intersects the passed in rectangle.
        /// </summary>
        public bool ContainsAnyPartOf(Rect rect)
        {
            return
            (
                _rubberband.Contains(rect) ||
                _rubberband.IntersectsWith(rect)
            );
        }


        /// <summary>
        /// Turns two corners into a Rect with non-negative size, since Rect rejects a negative
        /// width or height; both points must have values because .Value is read. Example: start
        /// (30,10) and end (10,40) give location (10,10), width 20, height 30.
        /// </summary>
        private void UpdateRubberband()
        {
            _rubberband.Location = new Point
            (
                Math.Min(_startPoint.Value.X, _endPoint.Value.X),
                Math.Min(_startPoint.Value.Y, _endPoint.Value.Y)
             );
            _rubberband.Width  = Math.Abs(_startPoint.Value.X - _endPoint.Value.X);
            _rubberband.Height = Math.Abs(_startPoint.Value.Y - _endPoint.Value.Y);
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(new SolidColorBrush(_color), _thickness);
            pen.DashStyle = _dashStyle;
            // Half the pen width: with thickness 1 the guidelines sit at each edge plus 0.5, which
            // snaps the stroke to device pixels so the dashed outline is not smeared across two
            // pixels.
            double adj = pen.Thickness / 2;

            // Create a guidelineset for the rectangle.
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(_rubberband.Left   + adj);
            guidelines.GuidelinesX.Add(_rubberband.Right  + adj);
            guidelines.GuidelinesY.Add(_rubberband.Top    + adj);
            guidelines.GuidelinesY.Add(_rubberband.Bottom + adj);

            drawingContext.PushGuidelineSet(guidelines);

            drawingContext.DrawRectangle
            (
                Brushes.Transparent,
                pen,
                _rubberband
            );
        
            drawingContext.Pop();

            base.OnRender(drawingContext);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RubberbandAdornerAutomationPeer(this);
        }


        private Point?  _startPoint;
        private Point?  _endPoint;
        private Rect     _rubberband;
        private Color    _color;
        private double   _thickness;
        private DashStyle _dashStyle;


        public class RubberbandAdornerAutomationPeer : FrameworkElementAutomationPeer
        {
            internal RubberbandAdornerAutomationPeer(RubberbandAdorner owner) : base(owner)
            {
                _owner = owner;

                // The automation ID is the class name and is set on the owning adorner when the
                // peer is created.
                AutomationProperties.SetAutomationId
                (
                    owner,
                    typeof(RubberbandAdorner).Name
                );
            }


            /// <summary>
            /// Returns the current rubberband unchanged, so the reported bounds follow the latest
            /// SetEndPoint.
            /// </summary>
            protected override Rect GetBoundingRectangleCore()
            {
                return _owner._rubberband;
            }


            private readonly RubberbandAdorner _owner;
        }
    }
}
