using System.Windows;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Ui Automation Peer for DropPreviewAdorner.
    /// </summary>
    internal class DropPreviewAdornerAutomationPeer : System.Windows.Automation.Peers.FrameworkElementAutomationPeer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropPreviewAdornerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The DropPreviewAdorner instance for this automation peer.</param>
        public DropPreviewAdornerAutomationPeer(DropPreviewAdorner owner, FrameworkElement feedbackUI)
            : base(owner)
        {
            _owner = owner;
            _feedbackUI = feedbackUI;
            // The id is fixed, so only one drop preview can be told apart at a time.
            System.Windows.Automation.AutomationProperties.SetAutomationId(owner, "DropPreviewAdorner");
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Return the bounding rectangle for this instance of the DropPreviewAdorner.
        /// </summary>
        /// <returns>The bounding rectangle for this instance of the DropPreviewAdorner.</returns>
        protected override Rect GetBoundingRectangleCore()
        {
            // Uses the canvas's desired size, so the rectangle is empty until the adorner has been
            // measured.
            Point position = new Point(_owner.Left, _owner.Top);
            Size feedbackUISize = _feedbackUI.DesiredSize;

            return new Rect(position, feedbackUISize);
        }

        #endregion

        #region Private Data

        private readonly DropPreviewAdorner _owner;
        private readonly FrameworkElement _feedbackUI;

        #endregion

    }
}
