/*
 * Code-behind whose constructor does nothing beyond loading the control's XAML layout through
 * InitializeComponent.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TrendChartStorageEditor.xaml
    /// </summary>
    public partial class TrendChartStorageEditor : UserControl
    {
        public TrendChartStorageEditor()
        {
            InitializeComponent();
        }
    }
}
