using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Invisible, hit-testable surface laid over a thumb to capture mouse drags and show the move
    /// cursor.
    /// </summary>
    internal class DragDropAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DragDropAdorner"/> class.
        /// </summary>
        /// <remarks>
        /// The given FrameworkElement is used solely as a size parameter and will not be visible.
        /// </remarks>
        public DragDropAdorner(FrameworkElement adornedElement): base(adornedElement)
        {
            // Unlike the other adorners it must receive input, since it is the drag surface.
            IsHitTestVisible = true;
            Cursor = Cursors.SizeAll;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Draws a transparent rectangle, just so that the adorner has something to render.
        /// If this is not drawn, the adorner will be collapsed in size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Have to have something to draw, or the DragDropAdorner's Control size will collapse.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(AdornedElement.RenderSize));

            base.OnRender(drawingContext);
        }

        #endregion
    }
}
