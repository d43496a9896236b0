// Stand-in for ActiproSoftware.Windows.Controls.Grids.TreeListViewColumnEventArgs (not served): the
// arguments of TreeListView.ColumnReordered; 009's handler reads nothing from them.
using System;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListViewColumnEventArgs : EventArgs
    {
    }
}
