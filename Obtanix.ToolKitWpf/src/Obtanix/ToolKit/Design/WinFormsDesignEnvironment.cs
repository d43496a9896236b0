using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Design;
using System.Windows.Input;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Win.ToolDesigner;
using Obtanix.ToolKit.Win.ToolDesigner.ToolTree;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.ViewModel;
using IClipboardService = System.ComponentModel.Design.IClipboardService;
using IFormsUIService = System.Windows.Forms.Design.IUIService;
using ISelectionService = System.ComponentModel.Design.ISelectionService;
using UserControl = System.Windows.Controls.UserControl;
using Obtanix.ToolKit.Utility;
using Obtanix.Sid;
using Clipboard = System.Windows.Clipboard;

namespace Obtanix.ToolKit.Design
{
    // Class for the WinForms version of the DesignEnvironment
    public class WinFormsDesignEnvironment : IServiceProvider, IHostSurfaceManagerProvider
    {
        private readonly IServiceProvider _serviceProvider;

        private readonly PresentationFactory _presentationFactory;
        private readonly Window _owner;

        private readonly ISynchronizeInvoke _synchronizingObject;

        /// <summary>
        /// WinForms host control is used for instance of the OnlinePageView
        /// </summary>
        private HostControl _hostControl;

        /// <summary>
        /// Instance of the HostSurfaceManager
        /// </summary>
        private HostSurfaceManager _hostSurfaceManager;

        /// <summary>
        /// Reference to the DesignToolsView window. This has to be stored so it can be disposed.
        /// </summary>
        private DesignToolsView _designToolsView;

        private DesignToolsViewModel _designToolsViewModel;

        /// <summary>
        /// Constructor for the WinFormsDesignEnvironment
        /// </summary>
        /// <param name="serviceProvider"> Provider service </param>
        /// <param name="presentationFactory"></param>
        /// <param name="synchronizingObject"> The object that is monitored </param>
        public WinFormsDesignEnvironment(IServiceProvider serviceProvider, Tool.PresentationFactory presentationFactory, Window owner, ISynchronizeInvoke synchronizingObject)
        {
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;
            _owner = owner;
            _synchronizingObject = synchronizingObject;
        }

        /// <summary>
        /// Returns True if the WinFormsDesignEnvironment has finished its load procedure
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return _hostControl != null && !_hostControl.IsDisposed;
            }
        }

        /// <summary>
        /// Returns the host control
        /// </summary>
        public System.Windows.Forms.Control DesignSurface
        {
            get
            {
                return _hostControl;
            }
        }

        /// <summary>
        /// Returns the host surface manager
        /// </summary>
        public HostSurfaceManager HostSurfaceManager
        {
            get { return _hostSurfaceManager; }
        }

        /// <summary>
        /// Changes the current view being edited in OnlinePageDesigner
        /// </summary>
        /// <param name="userInteraction"></param>
        /// <param name="view"> The view to change to </param>
        public void ChangeDesigningView(IUserInteraction userInteraction, BaseView view)
        {
            // Set userInteraction
            UIService uiService = _hostControl.HostSurface.GetService(typeof(UIService)) as UIService;
            if (uiService != null)
                uiService.UserInteraction = userInteraction;

            // The design tools view model exists only after CreateDesignToolsWindow ran while the
            // environment was loaded.
            if (_designToolsViewModel != null) // Design tools window should be loaded
            {
                _designToolsViewModel.View = view;
            }
        }

        /// <summary>
        /// Loads up the DesignEnviroment
        /// </summary>
        /// <param name="uiService"></param>
        /// <param name="presentationFactory"></param>
        public void Load(UIService uiService, PresentationFactory presentationFactory)
        {
            // Get the tool document provider
            IToolDocumentProvider toolDocProvider = (IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider));

            // Create a new HostSurfaceManager, set it to the property, and set the DesignSurface to DesignSurface property
            _hostSurfaceManager = new HostSurfaceManager(presentationFactory);

            // Create the services needed for GetNewHost()
            _hostSurfaceManager.AddService(typeof(IFormsUIService), uiService);
            _hostSurfaceManager.AddService(typeof(IToolDocumentProvider), toolDocProvider);
            // The tool document itself is registered as the device applications provider, so it
            // must be non-null before Load is called.
            _hostSurfaceManager.AddService(typeof(IDeviceApplicationsProvider), toolDocProvider.ToolDocument);
            _hostSurfaceManager.AddService(typeof(DataLogProvider), (DataLogProvider)_serviceProvider.GetService(typeof(DataLogProvider)));
            _hostSurfaceManager.AddService(typeof(UIService), uiService);
            _hostSurfaceManager.AddService(typeof(IApplicationStateService), _serviceProvider.GetService(typeof(IApplicationStateService)));
            _hostSurfaceManager.AddService(typeof(ISidDocumentProvider), _serviceProvider.GetService(typeof(ISidDocumentProvider)));

            // Create the host control and set it's host surface to the DesignSurface property
            _hostControl = _hostSurfaceManager.GetNewHost(typeof(OnlinePageView));

            // ToolDocument's serviceProvider is used to find the UIService
            toolDocProvider.ToolDocument.ServiceProvider = _hostControl.HostSurface;

            // Activate the design surface
            _hostSurfaceManager.ActiveDesignSurface = _hostControl.HostSurface;

            // Subscribes on the selection service resolved from the outer provider, not the host
            // surface; Unload removes this handler from the same source, so both must resolve to
            // the same instance or the handler leaks.
            SelectionService.SelectionChanged += OnSelectionChanged;
        }

        public IComponent GetRootComponent()
        {
            IDesignerHost designerHost = (IDesignerHost)_hostControl.HostSurface.GetService(typeof(IDesignerHost));

            return designerHost.RootComponent;
        }

        /// <summary>
        /// Unloads the DesignEnvironment
        /// </summary>
        public void Unload()
        {
            // Must run before the host control is disposed so the handler no longer fires against
            // a torn-down surface.
            SelectionService.SelectionChanged -= OnSelectionChanged;

            // Remove the services from the HostSurface
            _hostControl.HostSurface.RemoveService(typeof(PagesViewModel));
            _hostControl.HostSurface.RemoveService(typeof(ISettingsPagesService));

            // Dispose of the HostControl
            _hostControl.Dispose();
            // Nulling the field makes IsLoaded false and makes GetService fall back to returning
            // null, so every Can* check reports disabled after unload.
            _hostControl = null;

            // Remove the services from the HostSurfaceManager
            _hostSurfaceManager.RemoveService(typeof(IToolDocumentProvider));
            _hostSurfaceManager.RemoveService(typeof(IDeviceApplicationsProvider));
            _hostSurfaceManager.RemoveService(typeof(DataLogProvider));
            // Removes the design tools view registered by CreateDesignToolsWindow; removal happens
            // even if the window was never created.
            _hostSurfaceManager.RemoveService(typeof(DesignToolsView));
            _hostSurfaceManager.RemoveService(typeof(IToolboxService));

            // Close and dispose the HostSurfaceManager
            _hostSurfaceManager.Dispose();
            _hostSurfaceManager = null;

            // Close and dispose of the design tools window
            if (_designToolsViewModel != null)
            {
                _designToolsViewModel.Dispose();
                _designToolsViewModel = null;
            }
        }

        /// <summary>
        /// Requerying makes WPF re-evaluate CanExecute for the Edit commands, which call
        /// CanCutCopy, CanDelete and the layering checks against the new selection.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Update the Edit menu commands
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Adds a service to the HostSurface
        /// </summary>
        /// <param name="type"> The service's type to add </param>
        /// <param name="serviceInstance"> The object instance of the service </param>
        public void AddService(Type type, object serviceInstance)
        {
            _hostControl.HostSurface.AddService(type, serviceInstance);
        }

        public DesignToolsViewModel CreateDesignToolsWindow(IToolDocumentProvider toolDocProvider, ToolKitSelectionService selectionService)
        {
            // Creation happens once; later calls return the existing view model without rebuilding
            // the view.
            if (_designToolsViewModel == null)
            {
                _designToolsView = new DesignToolsView();

                _hostSurfaceManager.AddService(typeof(DesignToolsView), _designToolsView);

                WpfUserInteraction userInteraction = new WpfUserInteraction(_designToolsView, "ToolKit");

                // When the host control is not loaded, the view is created and registered but no
                // view model is built, so this method returns null and the next call creates and
                // registers another view.
                if (IsLoaded)
                {
                    _designToolsViewModel = new DesignToolsViewModel(_designToolsView, toolDocProvider.ToolDocument,
                                                                     _serviceProvider, _synchronizingObject,
                        new Win.ToolDesigner.ComponentsPanelViewModel(toolDocProvider.ToolDocument, _serviceProvider, _presentationFactory),
                        new Win.ToolDesigner.ToolExplorerPanelViewModel(new ToolTreeFactoryWin(this._designToolsView, toolDocProvider.ToolDocument, selectionService, userInteraction, this._serviceProvider), selectionService, userInteraction, _serviceProvider),
                        userInteraction, selectionService);

                    _designToolsViewModel.AddSelectionService(_serviceProvider);

                    // The toolbox service is only registered once the design tools view model
                    // exists; Unload removes it unconditionally.
                    _hostSurfaceManager.AddService(typeof(IToolboxService), new ToolboxService());
                }
            }

            return _designToolsViewModel;
        }

        public void ShowDesignToolsWindow(IToolDocumentProvider toolDocProvider, ToolKitSelectionService selectionService)
        {
            CreateDesignToolsWindow(toolDocProvider, selectionService);

            if (_designToolsViewModel != null)
            {
                // Show the design tools window
                _designToolsViewModel.Show();
            }
        }

        /// <summary>
        /// Selection service used by the designer has changed, store the new instance in service property.
        /// </summary>
        public void UpdateCurrentSelectionService(System.ComponentModel.Design.ISelectionService selectionService)
        {
            if (_designToolsViewModel != null)
            {
                _designToolsViewModel.UpdateCurrentSelectionService(selectionService);
            }
        }

        /// <summary>
        /// Determines if the commands we use are enabled.
        /// </summary>
        /// <returns>True if the command can be enabled.</returns>
        public bool CanCutCopy(PageView pageView)
        {
            if (!IsLoaded || pageView == null)
                return false;

            if (SelectionService == null)
            {
                return false;
            }

            // The page view itself is the root of the design surface; cutting, copying or deleting
            // it is blocked even when other controls are also selected.
            return (SelectionService.GetSelectedComponents().Count > 0) && (!SelectionService.GetComponentSelected(pageView));
        }

        /// <summary>
        /// Determines if the commands we use are enabled.
        /// </summary>
        public bool CanPaste()
        {
            if (!IsLoaded)
                return false;

            // Reading the clipboard can throw when another process holds it open, so any failure
            // simply leaves the paste command disabled.
            IDataObject cdo = null;
            try
            {

                cdo = Clipboard.GetDataObject();
            }
            catch
            {
            }

            // This is the clipboard format the WinForms designer uses for serialized components,
            // so only designer copies enable paste.
            if ((cdo != null) && (cdo.GetDataPresent("CF_DESIGNERCOMPONENTS_V2")))
                return true;
            return false;
        }

        /// <summary>
        /// Determines if the commands we use are enabled.
        /// </summary>
        public bool CanDelete(PageView pageView)
        {
            if (!IsLoaded || pageView == null)
                return false;

            if (SelectionService == null)
            {
                return false;
            }

            return (SelectionService.GetSelectedComponents().Count > 0) && (!SelectionService.GetComponentSelected(pageView));
        }

        /// <summary>
        /// Determines if we can bring the current selection to the front.
        /// </summary>
        public bool CanBringToFront()
        {
            if (!IsLoaded)
                return false;

            if (SelectionService == null)
            {
                return false;
            }

            // Layering needs exactly one primary control whose parent exposes
            // IControlCollectionService; multiple selections are rejected.
            return (SelectionService.GetSelectedComponents().Count == 1) && (ControlCollectionService != null);
        }

        /// <summary>
        /// Determines if we can send the current selection to the back.
        /// </summary>
        public bool CanSendToBack()
        {
            if (!IsLoaded)
                return false;

            if (SelectionService == null)
            {
                return false;
            }

            return (SelectionService.GetSelectedComponents().Count == 1) && (ControlCollectionService != null);
        }

        /// <summary>
        /// Cuts the current selection from the form and places it on the clipboard.
        /// </summary>
        public void Cut()
        {
            try
            {
                _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Cut);
            }
            catch (Exception)
            {
                HandleCutCopyPasteException();
            }
        }

        /// <summary>
        /// Copies the current selection to the clipboard.
        /// </summary>
        public void Copy()
        {
            try
            {
                _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Copy);
            }
            catch (Exception)
            {
                HandleCutCopyPasteException();
            }
        }

        /// <summary>
        /// Pastes the current contents of the clipboard to the form.
        /// </summary>
        public void Paste()
        {
            try
            {
                _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Paste);
            }
            catch (Exception)
            {
                HandleCutCopyPasteException();
            }
        }

        /// <summary>
        /// Deletes the current selection from the form.
        /// </summary>
        public void Delete()
        {
            // Unlike cut, copy and paste, exceptions from delete are not caught here and propagate
            // to the caller.
            _hostControl.HostSurface.MenuCommandService.GlobalInvoke(StandardCommands.Delete);
        }

        /// <summary>
        /// Brings the currently selected control to the front.
        /// </summary>
        public void BringToFront()
        {
            if (ControlCollectionService != null)
                ControlCollectionService.BringToFront(SelectionService.PrimarySelection as System.Windows.Forms.Control);
        }

        /// <summary>
        /// Sends the currently selected control to the back.
        /// </summary>
        public void SendToBack()
        {
            if (ControlCollectionService != null)
                ControlCollectionService.SendToBack(SelectionService.PrimarySelection as System.Windows.Forms.Control);
        }

        /// <summary>
        /// Exception was thrown on Cut, Copy, Paste operation.  If an exception was thrown, clear the selection
        /// services, clear the clipboard, and display a generic error message.
        /// </summary>
        private void HandleCutCopyPasteException()
        {
            if (SelectionService == null)
            {
                return;
            }

            // Overwrites the clipboard with an empty object so a failed operation cannot leave
            // partial designer data that would enable paste.
            System.Windows.Clipboard.SetDataObject(new object());
            // Passing null clears the selection, which also raises SelectionChanged and requeries
            // the command states.
            SelectionService.SetSelectedComponents(null);

            UIService uiService = _hostControl.HostSurface.GetService(typeof(UIService)) as UIService;
            if (uiService != null)
                uiService.UserInteraction.DisplayError(null, "Unable to perform the operation.");
        }

        /// <summary>
        /// Gets the selection service.
        /// </summary>
        private ISelectionService SelectionService
        {
            get { return _serviceProvider.GetService(typeof(ISelectionService)) as ISelectionService; }
        }

        /// <summary>
        /// Gets the control collection service for the currently selected control.
        /// </summary>
        private IControlCollectionService ControlCollectionService
        {
            get
            {
                // Throws if no selection service is available; callers check SelectionService for
                // null first.
                System.Windows.Forms.Control selectedControl = SelectionService.PrimarySelection as System.Windows.Forms.Control;
                if (selectedControl != null)
                {
                    // Only parents that implement IControlCollectionService support reordering;
                    // other parents yield null and disable layering.
                    return selectedControl.Parent as IControlCollectionService;
                }
                return null;
            }
        }

        /// <summary>
        /// Implement the GetService method of IServiceProvider.
        /// </summary>
        /// <param name="serviceType">The type of service requested.</param>
        /// <returns>An object of the type requested, or null.</returns>
        public object GetService(Type serviceType)
        {
            if (_hostControl != null)
            {
                // Looks only at the host surface; services from the outer provider are not
                // consulted here.
                object service = _hostControl.HostSurface.GetService(serviceType);
                if (service != null)
                {
                    return service;
                }
            }

            // Didn't find the service
            return null;
        }
    }
}
