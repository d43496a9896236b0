using System;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Runs the device wizards of the application in a WizardView over the main window: loading
    /// a settings file into a device (ISettingsActionProvider, which the ToolKit API asks for) and
    /// loading an application (FirmwareUpdater). The connected network is lent to the wizard
    /// (its communications suspended, or, without a connected device, disconnected and none
    /// lent) and restored afterwards; the status bar tells what runs.
    /// </summary>
    public class WizardActions : ISettingsActionProvider
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly MainViewStatusBarViewModel _statusBarViewModel;
        private readonly ITelemetry _telemetry;

        public WizardActions(IServiceProvider serviceProvider, MainViewStatusBarViewModel statusBarViewModel, ITelemetry telemetry)
        {
            _serviceProvider = serviceProvider;
            _statusBarViewModel = statusBarViewModel;
            _telemetry = telemetry;
        }

        public void RunSettingsLoadAction(string statusText, string procedureTitle, string procedureImageKey, string helpPath)
        {
            RunWizard(statusText, procedureTitle, (view, network) => new SettingsLoader(view, view, network, _serviceProvider));
        }

        public void LoadApplication()
        {
            RunWizard("Loading Application", "Load Application", (view, network) =>
                new FirmwareUpdater(view, view, network, _serviceProvider) { InitialDirectory = WpfApplicationProperties.Singleton.ApplicationFileDirectory });
        }

        private void RunWizard(string statusText, string title, Func<WizardView, INetwork, IDisposable> createWizard)
        {
            var network = ((INetworkProvider)_serviceProvider.GetService(typeof(INetworkProvider)))?.Network;
            var suspended = false;
            if (network != null && network.ConnectedDeviceCount == 0)
            {
                network.Disconnect();
                network = null;
            }
            else if (network != null)
            {
                network.SuspendCommunications();
                suspended = true;
            }
            _statusBarViewModel?.SetCommunicationsTextAndIgnoreUpdates(statusText);
            try
            {
                var view = new WizardView(title, _telemetry) { Owner = Application.Current?.MainWindow };
                using (createWizard(view, network))
                {
                    view.ShowDialog();
                }
            }
            finally
            {
                if (suspended)
                {
                    network.RestoreCommunications();
                }
                _statusBarViewModel?.RestoreCommunicationsUpdateListening();
            }
        }
    }
}
