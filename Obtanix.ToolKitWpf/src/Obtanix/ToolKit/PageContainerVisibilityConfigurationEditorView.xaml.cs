/*
 * Code-behind for the dialog window; it only loads its XAML-defined content.
 */
namespace Obtanix.ToolKit
{
    public partial class PageContainerVisibilityConfigurationEditorView : Obtanix.ToolKitWpf.CustomWindow
    {
        public PageContainerVisibilityConfigurationEditorView()
        {
            this.InitializeComponent();
        }
    }
}
