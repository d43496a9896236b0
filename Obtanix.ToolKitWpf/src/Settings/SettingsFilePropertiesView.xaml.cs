namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for SettingsFilePropertiesView.xaml: the header and notes of a settings
    /// file (SettingsFilePropertiesViewModel), shown from a settings editor.
    /// </summary>
    public partial class SettingsFilePropertiesView : CustomWindow
    {
        public SettingsFilePropertiesView()
        {
            // Builds the window from its XAML; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
