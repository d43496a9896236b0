// Stand-in for ActiproSoftware.Windows.Controls.Grids.TreeListViewColumn (not served): a column of a
// TreeListView; 009 keys the columns by their Tag.
using System.Windows;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListViewColumn : DependencyObject
    {
        public object Tag { get; set; }
    }
}
