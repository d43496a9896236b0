/*
 * A Button subclass whose constructor only loads the look and behaviour defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Controls
{
    public partial class ViewAllPageNavigationHistoryButton : Button
    {
        public ViewAllPageNavigationHistoryButton()
        {
            InitializeComponent();
        }
    }
}
