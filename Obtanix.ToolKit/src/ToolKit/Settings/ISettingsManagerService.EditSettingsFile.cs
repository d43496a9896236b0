using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    public partial interface ISettingsManagerService
    {
        /// <summary>
        /// Opens the settings file in the editor chosen for it: the generic editor, or the
        /// designed editor of a settings view of the open tool made for the file's SID (the user
        /// chooses where there are several). False when the user cancels, or when the file needs a
        /// designed editor the open tool does not have (the user told so).
        /// </summary>
        bool EditSettingsFile(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory);
    }
}
