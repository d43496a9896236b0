using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// This control provides the side panels next to a tab's contents with a series of view controls.
    /// </summary>
    public partial class SideTabPanel : UserControl
    {
        /// <summary>
        /// The child panels are declared in SideTabPanel.xaml; no code-behind logic.
        /// </summary>
        public SideTabPanel()
        {
            InitializeComponent();
        }
    }
}
