/*
 * Owns the designer window and its view model on behalf of a service container.
 * CreateDesignToolsWindow builds the window on first use, registers it as a service, and
 * constructs the view model with its three panels, which all share one WpfUserInteraction.
 * ShowDesignToolsWindow creates these if needed, then shows and activates the window. However the
 * window closes (by the user, by CloseDesignToolsView or through the view model's OnCloseView),
 * the Closed handler disposes the view model and unregisters the window, so the next create call
 * starts fresh.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.ToolTree;
using Obtanix.ToolKitWpf.ToolDesigner.ViewModels;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class DesignToolsViewProvider : IDisposable
    {
        private readonly ToolKitSelectionService _toolKitSelectionService;
        private readonly IServiceContainer _serviceContainer;
        private DesignToolsView _designToolsView;
        private DesignToolsViewModel _designToolsViewModel;

        public DesignToolsViewProvider(ToolKitSelectionService toolKitSelectionService, IServiceContainer serviceContainer)
        {
            _toolKitSelectionService = toolKitSelectionService;
            _serviceContainer = serviceContainer;
        }

        public void Dispose()
        {
            // Closing first lets OnDesignToolsViewClosed do the teardown; the remaining lines
            // repeat that teardown for anything still set afterwards.
            CloseDesignToolsView();
            _designToolsViewModel?.Dispose();
            _designToolsViewModel = null;
            _serviceContainer.RemoveService(typeof(DesignToolsView));
            if (_designToolsView != null)
            {
                _designToolsView.DataContext = null;
                _designToolsView = null;
            }
        }

        public void RemoveSelectionService(IServiceContainer serviceContainer)
        {
            _designToolsViewModel?.RemoveSelectionService(serviceContainer);
        }

        public void ChangeDesigningView(BaseView view, SelectionService selectionService)
        {
            // Skipped when no view model exists yet or the view is already the designing one, so
            // the selection service is refreshed only on a real view change.
            if (_designToolsViewModel != null && _designToolsViewModel.View != view)
            {
                _designToolsViewModel.View = view;
                _designToolsViewModel.ToolExplorerPanelViewModel.UpdateCurrentSelectionService(selectionService);
            }
        }

        public void CreateDesignToolsWindow(IToolDocumentProvider toolDocProvider, IServiceProvider serviceProvider)
        {
            var telemetry = (ITelemetry)_serviceContainer.GetService(typeof(ITelemetry));
            // Captured before the window is created, because DataContext and OnCloseView are wired
            // only for a window made by this call.
            var isNewView = _designToolsView == null;
            if (_designToolsView == null)
            {
                _designToolsView = new DesignToolsView();
                _designToolsView.Closed += OnDesignToolsViewClosed;
            }
            if (_designToolsViewModel == null)
            {
                // Registration and view model creation happen together here, and the Closed
                // handler undoes both.
                _serviceContainer.AddService(typeof(DesignToolsView), _designToolsView);
                var wpfUserInteraction = new WpfUserInteraction(_designToolsView, "ToolKit", telemetry);
                _designToolsViewModel = new DesignToolsViewModel(_designToolsView, toolDocProvider.ToolDocument,
                    new ComponentsPanelViewModel(toolDocProvider.ToolDocument, _serviceContainer),
                    new ToolExplorerPanelViewModel(new ToolTreeFactory(_designToolsView, toolDocProvider.ToolDocument,
                        _toolKitSelectionService, wpfUserInteraction, serviceProvider), _toolKitSelectionService, wpfUserInteraction),
                    new ValidationPanelViewModel(toolDocProvider.ToolDocument, _toolKitSelectionService, wpfUserInteraction, telemetry),
                    wpfUserInteraction);
            }
            if (isNewView)
            {
                _designToolsViewModel.OnCloseView = CloseDesignToolsView;
                _designToolsView.DataContext = _designToolsViewModel;
            }
            // Runs on every call; the explorer ignores a service it already tracks.
            _designToolsViewModel.AddSelectionService(serviceProvider);
        }

        public void ShowDesignToolsWindow(IToolDocumentProvider toolDocProvider, IServiceProvider selectionServiceServiceProvider)
        {
            CreateDesignToolsWindow(toolDocProvider, selectionServiceServiceProvider);
            // Restores a minimized window and brings it to the foreground after showing it.
            _designToolsView.Show();
            _designToolsView.WindowState = WindowState.Normal;
            _designToolsView.Activate();
        }

        public void CloseDesignToolsView()
        {
            _designToolsView?.Close();
        }

        private void OnDesignToolsViewClosed(object sender, EventArgs e)
        {
            // Ignores Closed raised by any window other than the current one.
            if (sender != _designToolsView)
            {
                return;
            }
            _designToolsView.DataContext = null;
            // The field is nulled before the view model is disposed: that Dispose invokes
            // OnCloseView, which is CloseDesignToolsView, and with the field already null the call
            // does nothing instead of closing the window again.
            _designToolsView = null;
            _designToolsViewModel?.Dispose();
            _designToolsViewModel = null;
            _serviceContainer.RemoveService(typeof(DesignToolsView));
        }
    }
}
