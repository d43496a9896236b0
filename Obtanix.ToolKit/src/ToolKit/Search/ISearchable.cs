using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Something whose properties search can look through; it shows the property that was found
    /// through HighlightedProperty and reports its changes, so a stale result can tell it is dirty.
    /// </summary>
    public interface ISearchable : INotifyPropertyChanged
    {
        /// <summary>
        /// parents holds the path from the searched node up to where the search started, nearest
        /// parent on top.
        /// </summary>
        IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents);

        SearchableProperty HighlightedProperty { get; set; }
    }
}
