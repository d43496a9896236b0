using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// The items panel of the searchable parameter tree: a virtualizing stack panel that lets the
    /// tree bring an item into view by its index, so its container is generated.
    /// </summary>
    public class MyVirtualizingStackPanel : VirtualizingStackPanel
    {
        public void BringIntoView(int index)
        {
            BringIndexIntoView(index);
        }
    }
}
