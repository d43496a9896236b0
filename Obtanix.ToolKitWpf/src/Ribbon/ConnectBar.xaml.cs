using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for ConnectBar.xaml
    /// </summary>
    public partial class ConnectBar : UserControl
    {
        /// <summary>
        /// Holds only the XAML-defined layout; there is no code-side logic.
        /// </summary>
        public ConnectBar()
        {
            InitializeComponent();
        }
    }
}
