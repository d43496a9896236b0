namespace Obtanix.ToolKit
{
    /// <summary>
    /// A node of a searchable tree as the multi-selection tree view (MultiSelectionTreeView)
    /// reads it: its name, its child count and whether it matches the current search.
    /// </summary>
    public interface ITreeNode
    {
        string Name { get; }

        int ChildCount { get; }

        bool MatchesCriteria { get; }
    }
}
