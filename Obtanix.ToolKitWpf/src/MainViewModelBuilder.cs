/*
 * Builds the main window's view model and ties it to the window: it registers a theme switcher
 * service, restores the saved window position, creates the MainViewModel with a callback that
 * closes the window, and routes the window's Activated and Closing events back into the view
 * model.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Views;

namespace Obtanix.ToolKitWpf
{
    public class MainViewModelBuilder : IMainViewModelBuilder
    {
        private readonly Window _mainWindow;
        private readonly Func<DesignToolsViewProvider, DesignEnvironment> _designEnvironmentProvider;
        private readonly ITelemetry _telemetry;
        private readonly IUserInteraction _userInteraction;

        public MainViewModelBuilder(Window mainWindow,
            Func<DesignToolsViewProvider, DesignEnvironment> designEnvironmentProvider,
            ITelemetry telemetry, IUserInteraction userInteraction)
        {
            _mainWindow = mainWindow;
            _designEnvironmentProvider = designEnvironmentProvider;
            _telemetry = telemetry;
            _userInteraction = userInteraction;
        }

        public MainViewModel GetMainViewModel(IServiceContainer serviceContainer, string productName, FileManagementService fileManagementService, string startupFileName)
        {
            serviceContainer.AddService(typeof(IThemeSwitcher), new ThemeSwitcher(WpfApplicationProperties.Singleton.ColorTheme));
            WindowPositioner.Singleton.SetWindowPosition(_mainWindow, WpfApplicationProperties.MainWindowPosition, WindowStartupLocation.Manual);

            // The view model is created before the event handlers below because their lambdas
            // capture it, and it is given closing as a delegate so it can close the window through
            // a callback.
            var mainViewModel = new MainViewModel(serviceContainer, productName, startupFileName, _userInteraction, _designEnvironmentProvider,
                fileManagementService, () => _mainWindow.Close(), _telemetry);

            _mainWindow.Activated += (sender, e) => mainViewModel.MainWindowActivated();
            // Closing is cancelled whenever AllowClose returns false, so the view model decides
            // whether the window may close.
            _mainWindow.Closing += (sender, e) => e.Cancel = !mainViewModel.AllowClose();

            return mainViewModel;
        }
    }
}
