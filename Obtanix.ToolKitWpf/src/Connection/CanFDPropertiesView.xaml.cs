using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Interaction logic for CanFDPropertiesView.xaml
    /// </summary>
    public partial class CanFDPropertiesView : UserControl
    {
        public CanFDPropertiesView()
        {
            // The two baud rate selectors are declared in CanFDPropertiesView.xaml; no code-behind
            // logic.
            InitializeComponent();
        }
    }
}
