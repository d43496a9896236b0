/*
 * A view for configuring data grid columns; Dispose passes disposal on to its column configuration
 * grid control.
 */
namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class DataGridColumnsConfigurationView
    {
        public DataGridColumnsConfigurationView()
        {
            InitializeComponent ();
        }

        public void Dispose ()
        {
            _columnsConfigurationDataGridView.Dispose ();
        }
    }
}
