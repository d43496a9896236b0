using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Ui Automation Peer for LoadingAdorner.
    /// </summary>
    internal class LoadingAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingAdornerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The LoadingAdorner instance for this automation peer.</param>
        public LoadingAdornerAutomationPeer(LoadingAdorner owner)
            : base(owner)
        {
            // Shared id for all loading adorners.
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }

        #endregion

        #region Private Constants

        private const string AutomationId = "LoadingAdorner";

        #endregion
    }
}
