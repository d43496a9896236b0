/*
 * Sort order of a column, with NotSet when no order is chosen.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    public enum SortDirection
    {
        NotSet, Ascending, Descending
    }
}
