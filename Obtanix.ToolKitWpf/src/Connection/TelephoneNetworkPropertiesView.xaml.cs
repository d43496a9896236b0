/*
 * Code-behind for the telephone network properties view. Its constructor only loads the content
 * and bindings defined in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Communications;
using System.Windows.Threading;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for TelephoneNetworkPropertiesView.xaml
    /// </summary>
    public partial class TelephoneNetworkPropertiesView : UserControl
    {
        public TelephoneNetworkPropertiesView()
        {
            InitializeComponent();
        }
    }
}
