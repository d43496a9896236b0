using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Displays a loading message over the adorned element in the Tool Designer.
    /// </summary>
    public class LoadingAdorner : Adorner
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingAdorner"/> class.
        /// </summary>
        public LoadingAdorner(FrameworkElement adornedElement)
            : base(adornedElement)
        {
            // The notice must not block input to the element it covers.
            IsHitTestVisible = false;
            _textBlock = new TextBlock
            {
                Text = "Loading...",
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // A resource reference follows theme changes to the brush at runtime.
            _textBlock.SetResourceReference(Control.ForegroundProperty, "ForegroundBrush");
            AddVisualChild(_textBlock);
        }

        #endregion

        /// <summary>
        /// Returns LoadingAdornerAutomationPeer for this instance.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new LoadingAdornerAutomationPeer(this);
        }

        #region Protected Methods

        /// <summary>
        /// Gets the number of visual children of the adorner.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns the visual child at the given index.
        /// </summary>
        /// <param name="index">The index of the child element to get.</param>
        /// <returns>The text block showing the loading message.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // One child only, so the index is ignored.
            return _textBlock;
        }

        /// <summary>
        /// Sets the size of the desired to be the same as the adorned element.
        /// </summary>
        /// <param name="constraint">The constraint data from MeasureOverride.</param>
        /// <returns>The desired size of the adorned element.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            _textBlock.Measure(constraint);
            // The adorner takes the adorned element's size so the text is centered over the whole
            // element, not sized to the text.
            return AdornedElement.DesiredSize;
        }

        /// <summary>
        /// Positions the child element by overriding ArrangeOverride(Size).
        /// </summary>
        /// <param name="finalSize">The size of the adorned element.</param>
        /// <returns>The given final size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arranging over the full area lets the text block's center alignment place the
            // message mid-element.
            _textBlock.Arrange(new Rect(new Point(0,0), finalSize));
            return finalSize;
        }

        #endregion

        #region Private Data

        private TextBlock _textBlock;

        #endregion
    }
}
