namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for SettingsComparisonView.xaml
    /// </summary>
    public partial class SettingsComparisonView : CustomWindow
    {
        /// <summary>
        /// Only loads the markup; the window's controls and their handlers come from the XAML.
        /// </summary>
        public SettingsComparisonView()
        {
            InitializeComponent();
        }
    }
}
