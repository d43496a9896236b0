/*
 * Code-behind for the status bar view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class MainViewStatusBar
    {
        public MainViewStatusBar()
        {
            InitializeComponent();
        }
    }
}
