using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    public partial interface ISettingsManagerService
    {
        /// <summary>
        /// Shows the two values of a composite setting of two compared settings files side by
        /// side, in a window owned by the user interaction's window.
        /// </summary>
        void ShowCompositeDifferences(CompositeValueDifference valueDifference, SettingsFile file1, string file1Name,
            SettingsFile file2, string file2Name, IUserInteraction userInteraction);
    }
}
