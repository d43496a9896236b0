// Stand-in for ActiproSoftware.Windows.Controls.Grids.TreeListView (not served): the settings tree of
// 009's GenericSettingsEditorTreeView: a selector with ordered columns (the user reorders them by
// dragging a header, which raises ColumnReordered). Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListView : Selector
    {
        public ObservableCollection<TreeListViewColumn> Columns { get; } = new ObservableCollection<TreeListViewColumn>();

        public event EventHandler<TreeListViewColumnEventArgs> ColumnReordered;

        /// <summary>Scrolls to the item at the given path; the stand-in draws nothing, so there is nothing to scroll.</summary>
        public void BringItemIntoViewByFullPath(string fullPath)
        {
        }
    }
}
