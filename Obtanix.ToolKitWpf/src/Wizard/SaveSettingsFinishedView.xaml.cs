using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// An incorporated view for completing a write from right to left. 
    /// </summary>
    public partial class SaveSettingsFinishedView : UserControl
    {
        /// <summary>
        /// Initializes the component.
        /// </summary>
        public SaveSettingsFinishedView()
        {
            // The CheckBox is enabled only while AllowOpeningOfSettingsFileAfterClosing is true,
            // through its binding.
            this.InitializeComponent();
        }
    }
}
