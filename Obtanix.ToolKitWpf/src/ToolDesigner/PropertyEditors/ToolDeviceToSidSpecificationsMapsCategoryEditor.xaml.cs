/*
 * Code-behind for a user control whose constructor only runs InitializeComponent, so any behaviour
 * of the control comes from its XAML markup and bindings.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Windows.Controls;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.ToolKit.Tool;
    using Obtanix.Utility;

    /// <summary>
    /// Interaction logic for ToolDeviceToSidSpecificationsMapsCategoryEditor.xaml
    /// </summary>
    public partial class ToolDeviceToSidSpecificationsMapsCategoryEditor : UserControl
    {
        public ToolDeviceToSidSpecificationsMapsCategoryEditor()
        {
            InitializeComponent();
        }
    }
}
