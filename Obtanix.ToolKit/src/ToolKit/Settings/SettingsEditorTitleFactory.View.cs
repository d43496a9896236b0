namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsEditorTitleFactory
    {
        /// <summary>
        /// The title of a designed editor of a settings view: the view's name.
        /// </summary>
        public static SettingsEditorTitleFactory CreatedFromView(SettingsView settingsView)
        {
            return new SettingsEditorTitleFactory(() => EditorName + " - " + settingsView.Name);
        }
    }
}
