/*
 * Enumerates three kinds of node change: added, removed and property changed.
 */
namespace Obtanix.ToolKit.ToolGraph
{
    public enum NodeChangeType
    {
        Added,
        Removed,
        PropertyChanged
    }
}
