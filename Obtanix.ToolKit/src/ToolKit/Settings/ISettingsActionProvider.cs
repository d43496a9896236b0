namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Runs the settings procedures on the devices in their wizard: loading a settings file into
    /// a device. The application hands it in as a service.
    /// </summary>
    public interface ISettingsActionProvider
    {
        /// <param name="statusText">What the status bar says while the wizard runs.</param>
        /// <param name="procedureTitle">The title of the wizard.</param>
        /// <param name="procedureImageKey">The resource key of the wizard's image.</param>
        /// <param name="helpPath">The help page of the procedure.</param>
        void RunSettingsLoadAction(string statusText, string procedureTitle, string procedureImageKey, string helpPath);
    }
}
