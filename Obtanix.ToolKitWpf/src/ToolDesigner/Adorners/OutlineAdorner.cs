using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Media;

using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Renders an outline rectangle around the adorned element.
    /// </summary>
    public class OutlineAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineAdorner"/> class.
        /// </summary>
        public OutlineAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
            _color = (Color)FindResource(ColorResourceKey);
            _thickness = (double)FindResource(ThicknessResourceKey);
            _dashStyle = (DashStyle)FindResource(DashStyleResourceKey);

            // Snapping and rounding keep the thin dashed outline crisp.
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns OutlineAdornerAutomationPeer for this instance.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new OutlineAdornerAutomationPeer(this);
        }

        /// <summary>
        /// Render a rectangle around the adorned element.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            // One-time extra layer update when the element has settled at its desired size but the
            // layer arrange is stale, so the outline is not left at an old size. The flag stops
            // this repeating on later renders.
            if ((adornerLayer != null) && (AdornedElement.RenderSize == AdornedElement.DesiredSize) &&
                (adornerLayer.IsArrangeValid == false) && (_adornedLayerUpdated == false))
            {
                adornerLayer.Update(AdornedElement);
                _adornedLayerUpdated = true;
            }

            Pen pen = new Pen(new SolidColorBrush(_color), _thickness) { DashStyle = _dashStyle };
            double penAdjust = pen.Thickness/2;

            Rect rectangle = new Rect(AdornedElement.RenderSize);

            // When drawing within a SwitchablePanelView / BufferedEditingView, the rectangle must be inset a little so that the
            // outline is not cut off by the panel's border.
            if (AdornedElement is SwitchablePanelView || AdornedElement is BufferedEditingView)
            {
                rectangle.Inflate(-penAdjust, -penAdjust);
            }
            else
            {
                rectangle.Inflate(penAdjust, penAdjust);
            }

            // Guidelines add half a pen width on top of the inflated edges; changing the inflate
            // changes where the stroke snaps.
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(rectangle.Left + penAdjust);
            guidelines.GuidelinesX.Add(rectangle.Right + penAdjust);
            guidelines.GuidelinesY.Add(rectangle.Top + penAdjust);
            guidelines.GuidelinesY.Add(rectangle.Bottom + penAdjust);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawRectangle(Brushes.Transparent, pen, rectangle); // Need to have something to draw or the adorner layout won't size correctly.
            drawingContext.Pop();
        }

        #endregion

        #region Private Constants

        private const string ThicknessResourceKey = "OutlineAdornerThickness";
        private const string ColorResourceKey = "OutlineAdornerColor";
        private const string DashStyleResourceKey = "OutlineAdornerDashStyle";

        #endregion

        #region Private Data

        private Color _color;
        private double _thickness;
        private DashStyle _dashStyle;
        private bool _adornedLayerUpdated;

        #endregion

    }
}
