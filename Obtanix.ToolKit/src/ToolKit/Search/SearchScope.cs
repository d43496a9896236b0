/*
 * Wraps a scope value so a list or combo box can show it. Name gives five of the scopes a spaced
 * display name, and ToString returns Name, so a control that shows its items through ToString
 * needs nothing more.
 */
namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// A scope offered in the search window, with the name it is shown by.
    /// </summary>
    public class SearchScope
    {
        public SearchScope(SearchScopeEnum scope)
        {
            Scope = scope;
        }

        public SearchScopeEnum Scope { get; }

        public string Name
        {
            get
            {
                switch (Scope)
                {
                    case SearchScopeEnum.EntireTool:
                        return "Entire Tool";
                    case SearchScopeEnum.CurrentView:
                        return "Current View";
                    case SearchScopeEnum.CurrentPage:
                        return "Current Page";
                    case SearchScopeEnum.ActiveView:
                        return "Active View";
                    case SearchScopeEnum.AllProperties:
                        return "All Properties";
                    // Selection, Connections and Identifier land here and are shown by their enum
                    // names, such as "Selection".
                    default:
                        return Scope.ToString();
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
