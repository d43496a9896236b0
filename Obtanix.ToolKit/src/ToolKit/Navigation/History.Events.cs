namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// Change notifications of a History, for the views that list it (PageHistoryUIController).
    /// </summary>
    public partial class History
    {
        /// <summary>Raised after Add, with the item added.</summary>
        public event HistoryChangedDelegate HistoryAdded;

        /// <summary>Raised after Remove, with the item removed.</summary>
        public event HistoryChangedDelegate HistoryDeleted;

        /// <summary>Raised after Clear, with a null item.</summary>
        public event HistoryChangedDelegate HistoryCleared;

        /// <summary>For an item whose display name changed; nothing in the history renames items.</summary>
        public event HistoryChangedDelegate HistoryItemNameChanged;
    }
}
