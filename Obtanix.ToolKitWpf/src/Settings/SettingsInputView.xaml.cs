using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The panel in which the user enters the settings a file lacks (SettingsInputViewModel).
    /// </summary>
    public partial class SettingsInputView : UserControl
    {
        public SettingsInputView()
        {
            InitializeComponent();
        }
    }
}
