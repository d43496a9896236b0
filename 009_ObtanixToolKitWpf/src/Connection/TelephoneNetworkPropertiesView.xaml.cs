using Obtanix.ToolKitWpf.Parameters;
using Obtanix.ToolKit.MDN;
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Communications.MDN;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Communications;
using System.Windows.Threading;
using Obtanix.Utility.Logging;
using Obtanix.ToolKit.Connections;
using Obtanix.ToolKit.ConnectionManagerInterfaces;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for TelephoneNetworkPropertiesView.xaml
    /// </summary>
    public partial class TelephoneNetworkPropertiesView : UserControl
    {
        /// <summary>
        /// The telephone settings panel is built entirely in XAML; the constructor only loads it.
        /// </summary>
        public TelephoneNetworkPropertiesView()
        {
            InitializeComponent();
        }
    }
}
