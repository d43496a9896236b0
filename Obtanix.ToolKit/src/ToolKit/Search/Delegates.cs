using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Delegate for starting to search.
    /// </summary>
    /// <param name="pattern">Pattern which should be searched for.</param>
    public delegate void StartSearch(string pattern);

    /// <summary>
    /// Delegate, which is used for navigation. The navigation target will be given as parameter.
    /// </summary>
    /// <param name="targetNavigation">The navigation target.</param>
    public delegate void Navigate(object targetNavigation);
    /// <summary>
    /// Passes the pages service to a search component.
    /// </summary>
    public delegate void SetPagesService(IPagesService pageViewService);
}
