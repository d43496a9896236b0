using System;
using System.Windows;
using System.Windows.Documents;

using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;


namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Adds Selection functionality and a thumb for repositioning a selected ContainerView.
    /// </summary>
    /// <remarks>
    /// Wraps a Thumb instance in a DragDropAdorner and sets a ContainerDragSourceAdapter to
    /// be the DataContext of that DragDropAdorner for dragging ContainerViews.
    /// </remarks>
    public class ContainerSelectionAdorner : SelectionAdorner
    {
        #region Private Data

        private readonly RepositionThumb _positionerThumb;
        private readonly ContainerDragSourceAdapter _containerDragSourceAdapter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerSelectionAdorner"/> class.
        /// </summary>
        public ContainerSelectionAdorner(FrameworkElement adornedElement, bool isPrimarySelection,
                                         IDragSource dragSource, IServiceProvider serviceProvider,
                                         PagesViewModel pagesViewModel, Page owningPage)
            : base(adornedElement, isPrimarySelection, ResizeDirection.All, serviceProvider, pagesViewModel, owningPage)
        {
            //create the positioner thumb.
            _positionerThumb = new RepositionThumb();
            // The thumb must be a visual child of this adorner to be measured, arranged and shown.
            VisualChildren.Add(_positionerThumb);
            DragDropAdorner mouseDragAdorner = new DragDropAdorner(_positionerThumb);

            // The adorner layer can only be found once the thumb is in the visual tree, so adding
            // the drag adorner waits for Loaded.
            _positionerThumb.Loaded += (sender, e) =>
            {
                AdornerLayer.GetAdornerLayer(_positionerThumb).Add(mouseDragAdorner);
            };

            // This offset must match the thumb placement in ArrangeOverride, 6 from the left and
            // half the thumb width above the top, or the drag area and the thumb drift apart.
            _containerDragSourceAdapter = new ContainerDragSourceAdapter(mouseDragAdorner, dragSource, adornedElement, new Point(6, -(_positionerThumb.Width / 2)));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Disposes of objects.
        /// </summary>
        /// <remarks>
        /// Called when an instance of this class goes out of scope rather than being called manually.
        /// Do not override for any other reason.
        /// </remarks>
        public override void Dispose()
        {
            // The adapter is released before the base so it stops handling drag input while the
            // selection is still intact.
            _containerDragSourceAdapter.Dispose();
            base.Dispose();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Positions the child elements by overriding ArrangeOverride(Size).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The thumb straddles the top edge, centered vertically on it, 6 in from the left.
            _positionerThumb.Arrange(new Rect(6,
                -(_positionerThumb.Width / 2),
                _positionerThumb.Width,
                _positionerThumb.Height));

            return base.ArrangeOverride(finalSize);
        }

        #endregion
    }
}
