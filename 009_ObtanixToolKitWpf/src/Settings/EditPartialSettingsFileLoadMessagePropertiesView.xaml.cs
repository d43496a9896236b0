using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for EditPartialSettingsFileLoadMessagePropertiesView.xaml
    /// </summary>
    public partial class EditPartialSettingsFileLoadMessagePropertiesView: CustomWindow
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public EditPartialSettingsFileLoadMessagePropertiesView()
        {
            // Loads the XAML layout; the window's content and named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
