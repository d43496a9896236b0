/*
 * Exposes the control's inner TextBlock to UI Automation under the class name
 * HighlightingTextBlock, reporting the automation id given at construction and marking the element
 * as both content and control.
 */
namespace Obtanix.ToolKitWpf.Controls
{
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    public class HighlightingTextBlockAutomationPeer : TextBlockAutomationPeer
    {
        private readonly string _automationId;

        /// <summary>
        /// The id is fixed when the peer is created; later changes on the control do not reach this
        /// peer.
        /// </summary>
        public HighlightingTextBlockAutomationPeer(TextBlock owner, string automationId)
            : base(owner)
        {
            this._automationId = automationId;
        }

        protected override string GetClassNameCore()
        {
            return "HighlightingTextBlock";
        }

        protected override string GetAutomationIdCore()
        {
            return this._automationId;
        }

        protected override bool IsContentElementCore()
        {
            return true;
        }

        protected override bool IsControlElementCore()
        {
            return true;
        }
    }
}
