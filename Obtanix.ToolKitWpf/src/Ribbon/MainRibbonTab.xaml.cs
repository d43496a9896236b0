/*
 * Code-behind for a ribbon tab whose content and layout come from its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for MainRibbonTab.xaml
    /// </summary>
    public partial class MainRibbonTab : RibbonTab
    {
        public MainRibbonTab()
        {
            InitializeComponent();
        }
    }
}
