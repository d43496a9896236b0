using System.Threading.Tasks;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The application's settings editors: opens settings files and the editors on them.
    /// </summary>
    public partial interface ISettingsManagerService
    {
        /// <summary>
        /// The settings file read from the path; null (the user told why) when it cannot be read.
        /// </summary>
        Task<SettingsFile> OpenSettingsFileAsync(IUserInteraction userInteraction, string fileName);

        /// <summary>
        /// Opens a generic settings editor (the settings by their name spaces) on the file.
        /// </summary>
        void OpenGenericEditor(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory);
    }
}
