using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for CanOpenPropertiesView.xaml
    /// </summary>
    public partial class CanOpenPropertiesView : UserControl
    {
        public CanOpenPropertiesView()
        {
            // The timeout box is declared in CanOpenPropertiesView.xaml; no code-behind logic.
            InitializeComponent();
        }
    }
}
