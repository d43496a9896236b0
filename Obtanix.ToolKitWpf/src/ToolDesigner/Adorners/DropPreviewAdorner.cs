using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Renders a dashed gray border around the panel, where user can drop the Widget.
    /// </summary>
    public class DropPreviewAdorner: Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropPreviewAdorner"/> class.
        /// </summary>
        public DropPreviewAdorner(Canvas feedbackUI, FrameworkElement adornedElement, Size draggedItemSize, FrameworkElement primarySelection)
            : base(adornedElement)
        {
            // The preview's visual child is the feedback canvas, which is positioned by Left and
            // Top and has its own adorners added when it enters a layer.
            _adornedElement = adornedElement;
            _draggedItemSize = draggedItemSize;
            _feedbackUI = feedbackUI;
            IsHitTestVisible = false;
            PrimarySelection = primarySelection;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the LayoutView that represents the primary selection.
        /// </summary>
        /// <value>The visual representation of the primary selection.</value>
        public FrameworkElement PrimarySelection { get; }

        /// <summary>
        /// Gets the bounds of the visual drop preview.
        /// </summary>
        internal Rect Bounds
        {
            // Size comes from the dragged item, not the measured canvas, so it can differ from the
            // automation peer's rectangle.
            get { return new Rect(new Point(Left, Top), _draggedItemSize); }
        }

        /// <summary>
        /// Gets the visual representation used to indicate a valid Widget drop target.
        /// </summary>
        /// <remarks>
        /// This visual representation is for internal use only.
        /// </remarks>
        internal Canvas FeedbackUI
        {
            get { return _feedbackUI; }
        }

        /// <summary>
        /// Gets or sets the distance between the left side of the adorned element and the left side of the drop preview.
        /// </summary>
        /// <value>The left absolute position.</value>
        public double Left
        {
            get { return _left; }
            set {
                _left = value;
                // The canvas offset is kept in step with the transform offset used in
                // GetDesiredTransform.
                _feedbackUI.SetValue(Canvas.LeftProperty, _left);
                UpdatePosition();
            }
        }

        /// <summary>
        /// Gets or sets the distance between the top of the adorned element and the top of the drop preview.
        /// </summary>
        /// <value>The top absolute position.</value>
        public double Top
        {
            get { return _top; }
            set
            {
                _top = value;
                _feedbackUI.SetValue(Canvas.TopProperty, _top);
                UpdatePosition();
            }
        }

        /// <summary>
        /// Gets the count of children for the adorner.
        /// </summary>
        /// <value>The count of visual children.</value>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Updates the adorner layer so that the drop preview is shown at its new position.
        /// </summary>
        private void UpdatePosition()
        {
            // Before the adorner is in a layer, Parent is null and the move is just stored until
            // layout.
            AdornerLayer adornerLayer = Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                // Makes the layer re-query GetDesiredTransform so the new offset is used.
                adornerLayer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// Measures the feedback UI and returns its desired size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // The adorner takes the canvas's desired size, not the adorned element's.
            _feedbackUI.Measure(constraint);
            return _feedbackUI.DesiredSize;
        }

        /// <summary>
        /// Positions the child elements by overriding ArrangeOverride(Size).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _feedbackUI.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Gets the element at the respective index. Visuals are children of the adorner layer.
        /// </summary>
        /// <param name="index">Index of the adorner child.</param>
        /// <returns>The visual child at the given index.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // Only one child exists, so the index is ignored.
            return _feedbackUI;
        }

        /// <summary>
        /// Get a GeneralTransformGroup for this GeneralTransform that transforms any involved coordinates
        /// to the desired place to draw the drop preview UI. This is done with a TranslateTransform instance,
        /// which is stored in a GeneralTransformGroup and then returned.
        /// </summary>
        /// <param name="transform">
        ///     2D matrix in homogeneous coordinates, which specifies an affine transformation
        /// between two-dimensional coordinate systems.
        /// </param>
        /// <returns>A transformation group for this GeneralTransform which handles coordinate transformation.</returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The translation comes first, so the preview moves by Left and Top in the adorned
            // element's space before the base placement applies.
            GeneralTransformGroup group = new GeneralTransformGroup { Children = { new TranslateTransform(Left, Top) } };
            // Only a positive Left turns the preview visible; nothing here hides it again, and a
            // zero or negative Left leaves it as it was.
            if (Left > 0)
            {
                Visibility = Visibility.Visible;
            }

            group.Children.Add(base.GetDesiredTransform(transform));
            return group;
        }

        /// <summary>
        /// Called when [create automation peer].
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new DropPreviewAdornerAutomationPeer(this, _feedbackUI);
        }

        /// <summary>
        /// Remove adorners from the feedback UI prior to removing the DropPreviewAdorner.
        /// </summary>
        public void StopRendering()
        {
            // Adorners added in OnVisualParentChanged live in other layers and are not removed
            // with this adorner, so they are cleared here first.
            foreach (FrameworkElement frameworkElement in _feedbackUI.Children)
            {
                RemoveAdorners(frameworkElement);
            }

            // Undoes the AddVisualChild done when the adorner first got a parent.
            RemoveVisualChild(_feedbackUI);
        }

        /// <summary>
        /// Recursively remove adorners from all children.
        /// </summary>
        /// <param name="element">The element to remove adorners from.</param>
        private void RemoveAdorners(FrameworkElement element)
        {
            // An element not in a visual tree has no layer and is skipped, but its children are
            // still walked.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(element);
            if (adornerLayer != null)
            {
                var adorners = adornerLayer.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        adornerLayer.Remove(adorner);
                    }
                }
            }

            // Recursion covers nested containers to any depth, matching AddOutlineAdorner.
            if (element is IContainerView)
            {
                var containerView = (IContainerView)element;
                foreach (FrameworkElement childElement in containerView.ChildElements)
                {
                    RemoveAdorners(childElement);
                }
            }
        }

        /// <summary>
        /// Adds the primary selection and outline adorner to the targeted Widget drop container.
        /// </summary>
        /// <param name="oldParent">The old parent.</param>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // A null old parent means the adorner was just added to a layer; children and adorners
            // are set up only then, not when it is removed.
            if (oldParent == null)
            {
                AddVisualChild(_feedbackUI);
                foreach (FrameworkElement childElement in _feedbackUI.Children)
                {
                    AddOutlineAdorner(childElement);
                }
            }
        }

        /// <summary>
        /// Adds an outline and selection adorner recursively down to any containers.
        /// </summary>
        /// <remarks>
        /// When dragging a container onto a drawing surface, we want to make sure the user is able
        /// to see any children within then container. Recursively add OutlineAdorners and
        /// SelectionAdorners down to any containers so children can be visualized when dragging.
        /// </remarks>
        /// <param name="element">The element to add an outline adorner to.</param>
        private void AddOutlineAdorner(FrameworkElement element)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(element);
            // No null check: the canvas children must already be inside an adorner decorator, or
            // this throws.
            adornerLayer.Add(new OutlineAdorner(element));

            if (element is IContainerView)
            {
                var containerView = (IContainerView)element;
                foreach (FrameworkElement childElement in containerView.ChildElements)
                {
                    AddOutlineAdorner(childElement);
                }
            }

            // The selection adorner is added after the children's adorners; only the element equal
            // to PrimarySelection is marked primary.
            adornerLayer.Add(new SelectionAdorner(element, element == PrimarySelection, SelectionAdorner.ResizeDirection.All));
        }

        #endregion

        #region Private Data

        private readonly Size _draggedItemSize;
        private readonly FrameworkElement _adornedElement;
        private readonly Canvas _feedbackUI; // feedback UI for Widget dragging.
        private double _top; // Distance between the top of the adorned element and the top of the drop preview.
        private double _left; // Distance between the left side of the adorned element and the left side of the drop preview.

        #endregion
    }
}
