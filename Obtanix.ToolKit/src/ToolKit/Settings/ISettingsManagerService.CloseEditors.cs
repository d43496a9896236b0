using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public partial interface ISettingsManagerService
    {
        /// <summary>
        /// Closes the open editor of the view (a settings view of the tool about to be removed),
        /// asking to save its changes; nothing when none is open.
        /// </summary>
        void CloseSettingsEditor(BaseView settingsView);

        /// <summary>
        /// Closes the open offline settings editor of the button (about to be removed); nothing
        /// when none is open.
        /// </summary>
        void CloseOfflineSettingsEditor(OfflineEditorButtonDescriptor button);
    }
}
