using System.Windows;
using Obtanix.ToolKit.Settings;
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

        /// <summary>
        /// OK writes the message properties into the settings file and closes the dialog as
        /// accepted.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is EditPartialSettingsFileLoadMessagePropertiesViewModel viewModel && viewModel.EditPartialSettingsMessageProperties())
            {
                DialogResult = true;
            }
        }
    }
}
