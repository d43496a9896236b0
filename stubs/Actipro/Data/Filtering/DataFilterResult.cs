// Stand-in for ActiproSoftware.Windows.Data.Filtering.DataFilterResult (not served): whether a filter
// keeps an item (009's Settings/TreeNodeFilter).
namespace ActiproSoftware.Windows.Data.Filtering
{
    public enum DataFilterResult
    {
        Included,
        Rejected
    }
}
