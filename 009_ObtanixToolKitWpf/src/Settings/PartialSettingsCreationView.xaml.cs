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
    }
}
