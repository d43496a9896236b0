using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Finds the properties matching a pattern within a scope.
    /// </summary>
    public interface ISearchEngine
    {
        SearchScopeEnum[] AllowedSearchScopes { get; }

        List<ISearchResultItem> Search(Regex regex, SearchScopeEnum searchScope, SearchableProperty.PropertyCategory[] categories);
    }
}
