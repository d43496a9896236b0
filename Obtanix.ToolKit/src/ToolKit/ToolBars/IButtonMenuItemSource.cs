/*
 * Supplies a header text and a command for a button menu entry.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.ToolBars
{
    public interface IButtonMenuItemSource
    {
        string Header { get; }
        ICommand Command { get; }
    }
}
