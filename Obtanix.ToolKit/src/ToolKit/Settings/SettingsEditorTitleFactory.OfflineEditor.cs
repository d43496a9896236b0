using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsEditorTitleFactory
    {
        /// <summary>
        /// The offline editor of a button is named by the button's editor title, or by its text
        /// while it has no title.
        /// </summary>
        public static SettingsEditorTitleFactory CreatedFromOfflineEditor(OfflineEditorButtonDescriptor button)
        {
            return new SettingsEditorTitleFactory(() => EditorName + " - " +
                (string.IsNullOrEmpty(button.EditorTitle?.ToString()) ? button.ButtonText?.ToString() : button.EditorTitle.ToString()));
        }
    }
}
