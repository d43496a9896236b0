using Obtanix.DataAccess;
using Obtanix.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Opens the search window on a settings editor's tree and the values of its settings file.
    /// The application hands it in as a service.
    /// </summary>
    public partial interface ISearchWindowService
    {
        void DisplaySearchView(GenericSettingsTree settingsTree, ISearchableParameterDocument searchableParameterDocument);
    }
}
