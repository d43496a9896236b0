using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for SwitchablePanelMappingEditorView.xaml
    /// </summary>
    public partial class SwitchablePanelMappingEditorView : CustomWindow
    {
        /// <summary>
        /// Window for the panel mapping dialog; the code-behind only loads the XAML.
        /// </summary>
        public SwitchablePanelMappingEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the dialog keeping the mapping as edited.
        /// </summary>
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
