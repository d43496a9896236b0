/*
 * Code-behind for the serial network properties view. Its constructor only loads the content and
 * bindings defined in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKitWpf.Dialogs;

namespace Obtanix.ToolKitWpf.Connection
{    /// <summary>
    /// Interaction logic for SerialNetworkPropertiesView.xaml
    /// </summary>
    public partial class SerialNetworkPropertiesView : UserControl
    {
        public SerialNetworkPropertiesView()
        {
            InitializeComponent();
        }    
    }
}
