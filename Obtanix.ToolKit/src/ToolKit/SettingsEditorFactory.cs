using Obtanix.Settings;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Opens the editor of a settings file made in the application (e.g. a partial settings file
    /// made from the settings the user picked from another file), through the settings manager.
    /// </summary>
    public class SettingsEditorFactory
    {
        private readonly ISettingsManagerService _settingsManagerService;

        public SettingsEditorFactory(ISettingsManagerService settingsManagerService)
        {
            _settingsManagerService = settingsManagerService;
        }

        /// <summary>
        /// Opens the generic editor on the partial settings file (not saved yet). The tool open at
        /// the time gives it no designed editor: a partial file holds only some of the settings
        /// the tool's settings views show.
        /// </summary>
        public void BuildSettingsEditorFromPartial(SettingsFile partialSettingsFile, ToolDocument toolDocument)
        {
            _settingsManagerService.OpenGenericEditor(partialSettingsFile, SettingsEditorTitleFactory.CreatedFromFile(partialSettingsFile));
        }
    }
}
