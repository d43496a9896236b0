/*
 * Describes a border to UI Automation clients. It wraps the owning Border, reports it as not
 * keyboard focusable and as a Group control type, and leaves every other automation answer to
 * FrameworkElementAutomationPeer. The constructor accepts any Border, not only a SelectionBorder.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    ///-----------------------------------------------------------------------------------------
    /// <summary>Defines the <see cref="SelectionBorderAutomationPeer" /></summary>
    ///-----------------------------------------------------------------------------------------
    public class SelectionBorderAutomationPeer : FrameworkElementAutomationPeer
    {
        ///-----------------------------------------------------------------------------------------
        /// <summary>Initializes a new instance of the <see cref="SelectionBorderAutomationPeer"/> class.</summary>
        /// <param name="owner">The owner<see cref="Border"/></param>
        ///-----------------------------------------------------------------------------------------
        public SelectionBorderAutomationPeer(Border owner)
            : base(owner)
        { }

        ///-----------------------------------------------------------------------------------------
        /// <summary>The IsKeyboardFocusableCore.</summary>
        /// <returns>The <see cref="bool"/></returns>
        ///-----------------------------------------------------------------------------------------
        protected override bool IsKeyboardFocusableCore()
        {
            // Returning false tells screen readers and other automation tools that the border
            // cannot take keyboard focus, whatever the element's own Focusable setting is.
            return false;
        }

        ///-----------------------------------------------------------------------------------------
        /// <summary>The GetAutomationControlTypeCore.</summary>
        /// <returns>The <see cref="AutomationControlType"/></returns>
        ///-----------------------------------------------------------------------------------------
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Group presents the border as a container that visually gathers other elements rather
            // than as an interactive control.
            return AutomationControlType.Group;
        }
    }
}
