/*
 * Code-behind for a page navigation editor control that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public partial class PageNavigationEditor : UserControl
    {
        public PageNavigationEditor()
        {
            this.InitializeComponent();
        }
    }
}
