using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Replaces the matches of a pattern in one search hit; false when the replace failed.
    /// </summary>
    public interface IReplaceEngine
    {
        bool Replace(ISearchResultItem searchResultItem, Regex regex, string replaceText);
    }
}
