using System;
using System.IO;
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The title of a settings editor, read again each time it is shown, so that it follows the
    /// file the editor saves to.
    /// </summary>
    public partial class SettingsEditorTitleFactory
    {
        private const string EditorName = "Settings Editor";

        private readonly Func<string> _getTitle;

        private SettingsEditorTitleFactory(Func<string> getTitle)
        {
            _getTitle = getTitle;
        }

        public string Title => _getTitle();

        /// <summary>
        /// The title of an editor of a settings file: its file name, or the application's
        /// description while the file has never been saved.
        /// </summary>
        public static SettingsEditorTitleFactory CreatedFromFile(SettingsFile settingsFile)
        {
            return new SettingsEditorTitleFactory(() => EditorName + " - " +
                (string.IsNullOrEmpty(settingsFile.FilePath) ? settingsFile.ApplicationDescription : Path.GetFileName(settingsFile.FilePath)));
        }
    }
}
