/*
 * Gives the run-mode selection adorner a UI Automation peer and, when the peer is created, stamps
 * the adorner with a fixed automation id so automation clients can locate it.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;

    internal class RunModeSelectionAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        private const string AutomationId = "RunModeSelectionAdorner";

        public RunModeSelectionAdornerAutomationPeer(RunModeSelectionAdorner owner)
            : base(owner)
        {
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }
    }
}
