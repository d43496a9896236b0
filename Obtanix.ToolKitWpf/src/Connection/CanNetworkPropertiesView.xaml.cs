using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for CanNetworkPropertiesView.xaml
    /// </summary>
    public partial class CanNetworkPropertiesView : UserControl
    {
        public CanNetworkPropertiesView()
        {
            // The protocol selector is declared in CanNetworkPropertiesView.xaml; no code-behind
            // logic.
            InitializeComponent();
        }
    }
}
