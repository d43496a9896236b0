using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Communications;

namespace Obtanix.ToolKitWpf.Connection
{    /// <summary>
    /// Interaction logic for XcpPropertiesView.xaml
    /// </summary>
    public partial class XcpPropertiesView : UserControl
    {
        /// <summary>
        /// Loads the XAML, which embeds the shared device grid beside the command and response id
        /// boxes.
        /// </summary>
        public XcpPropertiesView()
        {
            InitializeComponent();
        }
    }
}
