/*
 * Code-behind for a page list that sizes its page column on load. Single mouse-downs clear the
 * selection, while the mouse-down after a double-click keeps it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.Design
{public partial class PageExplorerView:UserControl

{
    private bool _doubleClicked = false;

    public PageExplorerView()
    {
        InitializeComponent();

        this.Loaded += PageExplorerView_Loaded;
    }

    private void PageExplorerView_Loaded(object sender, RoutedEventArgs e)
    {
        // MinWidth is pinned to the loaded width before the column switches to star sizing. The
        // column then grows with the grid but never gets narrower than its first layout.
        _pagesColumn.MinWidth = _pagesColumn.ActualWidth;
        _pagesColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
    }

    private void pageList_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The flag is cleared on every mouse-down, so only the first mouse-down after a
        // double-click keeps the selection.
        if (!_doubleClicked)
            ((DataGrid)sender).SelectedItem = null;

        _doubleClicked = false;
    }

    protected void HandleListItemDoubleClick(object sender, MouseButtonEventArgs e)
    {
        _doubleClicked = true;
        pageList.CancelEdit();
    }
} }
