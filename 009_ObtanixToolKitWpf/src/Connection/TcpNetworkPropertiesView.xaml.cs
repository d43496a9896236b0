using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Connections;
using Obtanix.ToolKit.ConnectionManagerInterfaces;
using Obtanix.ToolKit.Localize;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for TcpNetworkPropertiesView.xaml
    /// </summary>
    public partial class TcpNetworkPropertiesView
    {
        /// <summary>
        /// Base class comes from the XAML root element, which makes this a UserControl.
        /// </summary>
        public TcpNetworkPropertiesView()
        {
            InitializeComponent();
        }
    }
}
