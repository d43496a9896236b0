/*
 * Shows one composite setting's two values from compared settings files side by side, in a window
 * made by the application's ISettingsViewFactory service.
 */
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsManagerService
    {
        public void ShowCompositeDifferences(CompositeValueDifference valueDifference, SettingsFile file1, string file1Name,
            SettingsFile file2, string file2Name, IUserInteraction userInteraction)
        {
            var viewFactory = (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory));
            // Opened with Show, not ShowDialog, so no result is awaited; the window is owned by
            // the user interaction's window.
            viewFactory.GetCompositeDifferencesView(valueDifference, file1, file1Name, file2, file2Name, userInteraction.Owner).Show();
        }
    }
}
