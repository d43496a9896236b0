using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Views
{
    /// <summary>
    /// Interaction logic for StartView.xaml
    /// </summary>
    public partial class StartView : UserControl
    {
        /// <summary>
        /// Three equal columns list tool, settings and datalog files.
        /// </summary>
        public StartView()
        {
            InitializeComponent();
        }
    }
}
