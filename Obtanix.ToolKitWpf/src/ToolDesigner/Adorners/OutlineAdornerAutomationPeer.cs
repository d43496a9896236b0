using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Ui Automation Peer for OutlineAdorner.
    /// </summary>
    internal class OutlineAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineAdornerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The OutlineAdorner instance for this automation peer.</param>
        public OutlineAdornerAutomationPeer(OutlineAdorner owner)
            : base(owner)
        {
            // Shared id for all outlines.
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }

        #endregion

        #region Private Constants

        private const string AutomationId = "OutlineAdorner";

        #endregion
    }
}
