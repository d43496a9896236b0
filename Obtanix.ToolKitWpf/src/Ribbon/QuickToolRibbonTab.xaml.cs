/*
 * Code-behind for a ribbon tab whose content is defined in XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls.Ribbon;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for QuickToolRibbonTab.xaml
    /// </summary>
    public partial class QuickToolRibbonTab : RibbonTab
    {
        public QuickToolRibbonTab()
        {
            InitializeComponent();
        }
    }
}
