using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Media;

using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Renders a line to where a new element would be dropped into the parameter list.
    /// </summary>
    public class ParameterGroupDropPreviewAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterGroupDropPreviewAdorner"/> class.
        /// </summary>
        public ParameterGroupDropPreviewAdorner(ParameterGroupView adornedElement) : base(adornedElement)
        {
            _parameterGroupView = adornedElement;
            // The view's Tag must hold a ParameterGroupDescriptor or the cast throws.
            _parameterGroupDescriptor = (ParameterGroupDescriptor)adornedElement.Tag;
            IsHitTestVisible = false;
            _color = (Color)FindResource(ColorResourceKey);
            _thickness = (double)FindResource(ThicknessResourceKey);

            // -1 means no drop point computed yet, so the first update always differs and redraws.
            DropIndex = -1;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the index of the position to insert the new element to.
        /// 0 inserts at the first position and Count will insert at the last.
        /// </summary>
        public int DropIndex
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the drop preview to have the same top and side-offset as
        /// the dropped item.
        /// </summary>
        /// <param name="e">The drag event args.</param>
        public void UpdateDropPoint(DragEventArgs e)
        {
            // Default line along the top of the rows grid, used when the group has no children.
            _droplineStart = _parameterGroupView._rowsGrid.TranslatePoint(new Point(0, 0), this);
            _droplineEnd = _parameterGroupView._rowsGrid.TranslatePoint(new Point(_parameterGroupView._rowsGrid.ActualWidth, 0), this);

            Point dropPosition = e.GetPosition(_parameterGroupView);
            // The previous index is kept only to decide whether a redraw is needed.
            int newDropIndex = DropIndex;
            DropIndex = 0;
            foreach (FrameworkElement itemControl in _parameterGroupView.ChildElements)
            {
                Point itempPosition = itemControl.TranslatePoint(new Point(0, 0), _parameterGroupView);
                // The drop goes before the first child whose top is at or below the pointer; the
                // line sits 3 above it.
                if (itempPosition.Y >= dropPosition.Y)
                {
                    _droplineStart = itempPosition;
                    // Line points are taken relative to the group view, though the defaults above
                    // are relative to this adorner.
                    _droplineStart.Offset(0, -3);
                    _droplineEnd = new Point(_droplineStart.X + itemControl.RenderSize.Width, _droplineStart.Y);
                    break;
                }
                else
                {
                    // Otherwise the line moves to 3 below this child and the index advances, so
                    // after all children it equals the child count.
                    _droplineStart = new Point(itempPosition.X, itempPosition.Y + itemControl.RenderSize.Height);
                    _droplineStart.Offset(0, 3);
                    _droplineEnd = new Point(_droplineStart.X + itemControl.RenderSize.Width, _droplineStart.Y);
                }

                DropIndex++;
            }

            // Redraws only when the index changes; a line that moves while the index stays the
            // same is not re-rendered.
            if (newDropIndex != DropIndex)
            {
                InvalidateVisual();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns ParameterGroupDropPreviewAdornerAutomationPeer for this instance.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ParameterGroupDropPreviewAdornerAutomationPeer(this);
        }

        /// <summary>
        /// Draws a line where the drop-item will be put.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(new SolidColorBrush(_color), _thickness);
                        
            double halfPenWidth = pen.Thickness / 2;
            GuidelineSet guidelines = new GuidelineSet();
            // These guidelines are fixed at 10 plus half the pen width and do not follow the
            // line's points.
            guidelines.GuidelinesX.Add(10 + halfPenWidth);
            guidelines.GuidelinesY.Add(10 + halfPenWidth);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawLine(pen, _droplineStart, _droplineEnd);
            drawingContext.Pop();

            base.OnRender(drawingContext);
        }

        #endregion

        #region Private Constants

        private const string ThicknessResourceKey = "ParameterGroupDropPreviewAdornerThickness";
        private const string ColorResourceKey = "ParameterGroupDropPreviewAdornerColor";

        #endregion

        #region Private Data

        private ParameterGroupView _parameterGroupView;
        private ParameterGroupDescriptor _parameterGroupDescriptor;

        private Point _droplineStart = new Point(0, 0);
        private Point _droplineEnd = new Point(0, 0);
        private Color _color;
        private double _thickness;

        #endregion
    }
}
