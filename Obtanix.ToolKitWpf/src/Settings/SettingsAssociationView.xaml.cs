/*
 * Code-behind for the settings association view; its constructor only calls InitializeComponent to
 * load the markup-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obtanix.ToolKitWpf;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for SettingsAssociationView.xaml
    /// </summary>
    public partial class SettingsAssociationView : UserControl
    {
        public SettingsAssociationView()
        {
            InitializeComponent();
        }
    }
}
