using Obtanix.ToolKitWpf.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for PageNavBar.xaml
    /// </summary>
    public partial class PageNavBar : UserControl
    {
        /// <summary>
        /// Holds the back and forward history split buttons and the page tree combo box declared in
        /// the XAML.
        /// </summary>
        public PageNavBar()
        {
            InitializeComponent();
        }
    }
}
