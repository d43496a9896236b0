using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKit.Settings
{
    public partial interface ISearchWindowService
    {
        /// <summary>
        /// Opens the search window on the views of a provider (an editor's pages) and the values
        /// of its parameter document; replacing opens it in replace mode.
        /// </summary>
        void DisplaySearchView(IToolGraphSearchProvider searchProvider, ISearchableParameterDocument searchableParameterDocument,
            ISearchNavigationService searchNavigationService, Func<bool> isConnected, bool replacing);

        /// <summary>
        /// Points an open search window at the provider of the window that became active.
        /// </summary>
        void RetargetSearchView(IToolGraphSearchProvider searchProvider, ISearchableParameterDocument searchableParameterDocument,
            ISearchNavigationService searchNavigationService);

        /// <summary>
        /// A searched window closed: the search no longer goes to its pages.
        /// </summary>
        void SearchableWindowClosed(ISearchNavigationService searchNavigationService);
    }
}
