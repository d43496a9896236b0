namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsManagerService
    {
        public void CloseSettingsEditor(Tool.BaseView settingsView)
        {
            if (settingsView is SettingsView view)
            {
                DesignedEditorOf(view)?.Close();
            }
        }

        /// <summary>
        /// The editor is found the way the designer finds it to select in it.
        /// </summary>
        public void CloseOfflineSettingsEditor(Tool.OfflineEditorButtonDescriptor button)
        {
            (ActivateOfflineSettingsEditorIfOpen(button, null) as BaseSettingsEditorViewModel)?.Close();
        }
    }
}
