/*
 * Code-behind for a ribbon tab declared in XAML; constructing it loads that markup and nothing
 * else happens here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;


namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for ViewRibbonTab.xaml
    /// </summary>
    public partial class ViewRibbonTab : RibbonTab
    {
        public ViewRibbonTab()
        {
            InitializeComponent();
        }
    }
}
