using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Media;

using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Provides interactive selection services for a Page by rendering a rectangle around
    /// a selected PageView.
    /// </summary>
    internal class HighlightAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HighlightAdorner"/> class.
        /// </summary>
        internal HighlightAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            // The pen is frozen once and reused for every render.
            IsHitTestVisible = false;
            InitializePen();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns HighlightAdornerAutomationPeer for this instance.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new HighlightAdornerAutomationPeer(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the Pen instance used to render the rectangle around the adorned
        /// element.
        /// </summary>
        private void InitializePen()
        {
            Color color = (Color)FindResource(ColorResourceKey);
            double thickness = (double)FindResource(ThicknessResourceKey);
            DashStyle dashStyle = (DashStyle)FindResource(DashStyleResourceKey);

            _pen = new Pen(new SolidColorBrush(color), thickness) { DashStyle = dashStyle };
            // A frozen pen cannot be changed and is cheaper to render repeatedly.
            _pen.Freeze();
        }

        /// <summary>
        /// Render a rectangle around the adorned element.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect rectangle = new Rect(AdornedElement.RenderSize);
            double penAdjust = _pen.Thickness / 2;

            // When drawing within a PageView, the rectangle must be inset a little so that the
            // outline is not cut off by the PageView's border.
            if (AdornedElement is PageView)
            {
                // Inset on a PageView keeps the whole stroke inside the page; other elements get
                // the outline outset so it sits just outside their bounds.
                rectangle.Inflate(-penAdjust, -penAdjust);
            }
            else
            {
                rectangle.Inflate(penAdjust, penAdjust);
            }

            // Guidelines on all four edges snap the stroke to device pixels.
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(rectangle.Left);
            guidelines.GuidelinesY.Add(rectangle.Top);
            guidelines.GuidelinesX.Add(rectangle.Right);
            guidelines.GuidelinesY.Add(rectangle.Bottom);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawRectangle(null, _pen, rectangle);
            drawingContext.Pop();
        }

        #endregion

        #region Private Constants

        private const string ThicknessResourceKey = "HighlightAdornerThickness";
        private const string ColorResourceKey = "HighlightAdornerColor";
        private const string DashStyleResourceKey = "HighlightAdornerDashStyle";

        #endregion

        #region Private Data

        private Pen _pen;

        #endregion
    }
}
