/*
 * Code-behind for a ribbon tab laid out in XAML; its constructor just loads the markup and adds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for ToolsRibbonTab.xaml
    /// </summary>
    public partial class ToolsRibbonTab : RibbonTab
    {
        public ToolsRibbonTab()
        {
            InitializeComponent();
        }
    }
}
