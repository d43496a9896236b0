using Obtanix.ToolKit.Search;

namespace Obtanix.ToolDesigner.ParameterTree
{
    /// <summary>
    /// A tree node that search looks through (when it is included in filtering) and that shows
    /// and brings into view the property found on it.
    /// </summary>
    public interface ITreeSearchable : ISearchable
    {
        bool IncludedInFiltering { get; }

        void Navigate();
    }
}
