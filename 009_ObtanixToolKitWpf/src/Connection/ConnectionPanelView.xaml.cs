using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for ConnectionPanelView.xaml
    /// </summary>
    public partial class ConnectionPanelView : UserControl
    {
        public ConnectionPanelView()
        {
            // Layout comes from ConnectionPanelView.xaml; this class adds no behaviour.
            InitializeComponent();
        }
    }
}
