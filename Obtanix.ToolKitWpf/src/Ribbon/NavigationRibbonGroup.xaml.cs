/*
 * Code-behind for a ribbon group defined in XAML; constructing it loads the markup through
 * InitializeComponent and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for NavigationRibbonGroup.xaml
    /// </summary>
    public partial class NavigationRibbonGroup : RibbonGroup
    {
        public NavigationRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
