using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// The page list of the page explorer (Design/PageExplorerView.xaml): a data grid of the pages
    /// of a view.
    /// </summary>
    public class PageExplorerDataGrid : DataGrid
    {
    }
}
