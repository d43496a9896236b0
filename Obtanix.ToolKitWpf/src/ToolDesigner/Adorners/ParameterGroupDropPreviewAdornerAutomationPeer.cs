using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Ui Automation Peer for ParameterGroupDropPreviewAdorner.
    /// </summary>
    internal class ParameterGroupDropPreviewAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterGroupDropPreviewAdornerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The ParameterGroupDropPreviewAdorner instance for this automation peer.</param>
        public ParameterGroupDropPreviewAdornerAutomationPeer(ParameterGroupDropPreviewAdorner owner)
            : base(owner)
        {
            // Shared id for all parameter drop previews.
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }

        #endregion

        #region Private Constants

        private const string AutomationId = "ParameterGroupDropPreviewAdorner";

        #endregion
    }
}
