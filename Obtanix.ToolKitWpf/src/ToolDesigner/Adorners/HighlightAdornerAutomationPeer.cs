using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Ui Automation Peer for HighlightAdorner.
    /// </summary>
    internal class HighlightAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HighlightAdornerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The HighlightAdorner instance for this automation peer.</param>
        public HighlightAdornerAutomationPeer(HighlightAdorner owner)
            : base(owner)
        {
            // The same id is used for every highlight.
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }

        #endregion

        #region Private Constants

        private const string AutomationId = "HighlightAdorner";

        #endregion
    }
}
