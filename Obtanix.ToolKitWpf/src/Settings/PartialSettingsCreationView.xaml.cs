using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
    public partial class PartialSettingsCreationView : CustomWindow
    {
        /// <summary>
        /// Code-behind only loads the XAML; the dialog's state and rules sit in
        /// PartialSettingsCreationViewModel.
        /// </summary>
        public PartialSettingsCreationView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Create makes the partial settings file of the ticked settings and opens its editor;
        /// the dialog then closes. With nothing ticked the user is told and the dialog stays.
        /// </summary>
        private void OnCreateClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is PartialSettingsCreationViewModel viewModel && viewModel.CreatePartialSettingsFile())
            {
                DialogResult = true;
            }
        }
    }
}
