/*
 * A Border subtype that looks up a default style of its own instead of Border's, and describes
 * itself to UI Automation through SelectionBorderAutomationPeer. The static constructor runs once
 * before the type is first used, so every instance shares the same style key.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    ///-----------------------------------------------------------------------------------------
    /// <summary>Defines the <see cref="SelectionBorder" /></summary>
    ///-----------------------------------------------------------------------------------------
    public class SelectionBorder : Border
    {
        ///-----------------------------------------------------------------------------------------
        /// <summary>Initializes static members of the <see cref="SelectionBorder"/> class.</summary>
        ///-----------------------------------------------------------------------------------------
        static SelectionBorder()
        {
            // Overriding the default style key makes WPF resolve a theme style keyed by the
            // SelectionBorder type rather than reusing the plain Border style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SelectionBorder),
                new FrameworkPropertyMetadata(
                    typeof(SelectionBorder)));
        }

        ///-----------------------------------------------------------------------------------------
        /// <summary>The OnCreateAutomationPeer.</summary>
        /// <returns>The <see cref="AutomationPeer"/></returns>
        ///-----------------------------------------------------------------------------------------
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Gives each instance its own peer, so automation clients see the peer's answers.
            return new SelectionBorderAutomationPeer(this);
        }
    }
}
