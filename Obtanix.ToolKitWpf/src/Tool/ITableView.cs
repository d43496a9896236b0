/*
 * Commits pending table edits, returning a flag for the outcome.
 */
namespace Obtanix.ToolKitWpf.Tool
{
    public interface ITableView
    {
        bool CommitChanges();
    }
}
