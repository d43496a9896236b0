/*
 * Acts as the application object behind the main window: it opens, creates, saves and closes one
 * tool document at a time, switches that document between a runtime page view and a WinForms
 * design surface, and manages a single network connection and the sessions it creates. Startup
 * runs in a fixed order: the constructor registers services and command-binding targets, OnStartup
 * builds the dispatcher-based Synchronizer, and the first OnActivated wires up the window, menus
 * and view models. Most state changes go out through SignalPropertyChanged for the bound main
 * view, and CommandManager.InvalidateRequerySuggested is called where command availability shifts.
 * GetService answers a fixed set of service types itself, then asks the design environment, and
 * finally falls back to the injected container.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Menus;
using Obtanix.ToolKit.Methods;
using Obtanix.ToolKit.SaveValues;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.StatusBars;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolBars;
using Obtanix.ToolKit.WpfUtility.Commands;
using Obtanix.ToolKit.Wizard;
using Obtanix.Utility;
using Obtanix.ToolKit.WpfUtility;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Forms.Cursors;

namespace Obtanix.ToolKit
{
   public partial class App : INetworkProvider, IPagesService, IDesignToolsFormService, IToolDocumentProvider, IServiceProvider, ISettingsActionService, IApplicationStateService, INotifyPropertyChanged
   {
      #region event:ToolDocumentOpened

      /// <summary>
      /// Backing delegate for ToolDocumentOpened. SignalToolOpened passes either the
      /// SealedToolDocument wrapper or the plain ToolDocument, so handlers receive an object and
      /// must test its type.
      /// </summary>
      private Action<object> _toolDocumentOpened;
      public event Action<object> ToolDocumentOpened
      {
         add
         {
            Action<object> prev;
            Action<object> cur = _toolDocumentOpened;

            // Lock-free subscribe: build a combined delegate from the current value and publish it
            // only if the field still holds that value. CompareExchange returns what it found, so
            // a mismatch with prev means another thread changed the field, and the loop retries
            // from that newer delegate.
            do
            {
               prev = cur;
               Action<object> newVal = (Action<object>)Delegate.Combine(prev, value);
               cur = Interlocked.CompareExchange(ref _toolDocumentOpened, newVal, prev);
            } while (cur != prev);
         }

         remove
         {
            Action<object> prev;
            Action<object> cur = _toolDocumentOpened;

            // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
            // added leaves the delegate unchanged, and removing the last handler sets the field to
            // null.
            do
            {
               prev = cur;
               Action<object> newVal = (Action<object>)Delegate.Remove(prev, value);
               cur = Interlocked.CompareExchange(ref _toolDocumentOpened, newVal, prev);
            } while (cur != prev);
         }
      }

      #endregion

      #region event:ToolDocumentClosed

      /// <summary>
      /// Raised by CloseToolDocument only after the document has been disposed and _toolDocument
      /// set to null, so handlers see no open tool through ToolDocument.
      /// </summary>
      private Action _toolDocumentClosed;
      public event Action ToolDocumentClosed
      {
         add
         {
            Action prev;
            Action cur = _toolDocumentClosed;

            // Same compare-and-swap subscription as ToolDocumentOpened, here for a parameterless
            // delegate.
            do
            {
               prev = cur;
               Action newVal = (Action)Delegate.Combine(prev, value);
               cur = Interlocked.CompareExchange(ref _toolDocumentClosed, newVal, prev);
            } while (cur != prev);
         }

         remove
         {
            Action prev;
            Action cur = _toolDocumentClosed;

            do
            {
               prev = cur;
               Action newVal = (Action)Delegate.Remove(prev, value);
               cur = Interlocked.CompareExchange(ref _toolDocumentClosed, newVal, prev);
            } while (cur != prev);
         }
      }

      #endregion

      #region event:PropertyChanged

      /// <summary>
      /// Read by SignalPropertyChanged; while it is null, nothing is bound and notifications are
      /// skipped.
      /// </summary>
      private PropertyChangedEventHandler _propertyChanged;
      public event PropertyChangedEventHandler PropertyChanged
      {
         add
         {
            PropertyChangedEventHandler prev;
            PropertyChangedEventHandler cur = _propertyChanged;

            // Lock-free combine, retried until no concurrent add or remove slipped in between the
            // read and the exchange.
            do
            {
               prev = cur;
               PropertyChangedEventHandler newVal = (PropertyChangedEventHandler)Delegate.Combine(prev, value);
               cur = Interlocked.CompareExchange(ref _propertyChanged, newVal, prev);
            } while (cur != prev);
         }

         remove
         {
            PropertyChangedEventHandler prev;
            PropertyChangedEventHandler cur = _propertyChanged;

            do
            {
               prev = cur;
               PropertyChangedEventHandler newVal = (PropertyChangedEventHandler)Delegate.Remove(prev, value);
               cur = Interlocked.CompareExchange(ref _propertyChanged, newVal, prev);
            } while (cur != prev);
         }
      }

      #endregion

      #region event:PageChanged

      /// <summary>
      /// Raised by GoToPage with the page just shown, after the page view and the page enumerator
      /// have both been moved to it.
      /// </summary>
      private Action<Page> _pageChanged;
      public event Action<Page> PageChanged
      {
         add
         {
            Action<Page> prev;
            Action<Page> cur = _pageChanged;

            // Compare-and-swap subscription, identical in shape to the other custom events above.
            do
            {
               prev = cur;
               Action<Page> newVal = (Action<Page>)Delegate.Combine(prev, value);
               cur = Interlocked.CompareExchange(ref _pageChanged, newVal, prev);
            } while (cur != prev);
         }

         remove
         {
            Action<Page> prev;
            Action<Page> cur = _pageChanged;

            do
            {
               prev = cur;
               Action<Page> newVal = (Action<Page>)Delegate.Remove(prev, value);
               cur = Interlocked.CompareExchange(ref _pageChanged, newVal, prev);
            } while (cur != prev);
         }
      }

      #endregion

      /// <summary>
      /// Container this class registers itself into (constructor and OnActivated) and that
      /// GetService falls back to for any type it does not answer itself.
      /// </summary>
      private readonly IServiceContainer _serviceContainer;

      /// <summary>
      /// WinForms panel inside the WPF main window. Its Controls hold either the runtime
      /// OnlinePageView or the design surface, and are cleared on every mode switch and on close.
      /// </summary>
      private readonly WorkspacePanel _workspacePanel;
      private SidDocumentAssigner _sidDocumentAssigner;
      /// <summary>
      /// Starts at NotLogging, is updated through the DataLoggingToFileChanged callback handed to
      /// each DataLogProvider, and is reset when a tool closes.
      /// </summary>
      private DataLog.LoggingState _dataLoggingState = DataLog.LoggingState.NotLogging;

      /// <summary>
      /// The open tool, or null when none is open. BindingCache, Save, ShowToolHomePage,
      /// CloseToolDocument and the Designing setter dereference it, so they expect a tool to be
      /// open.
      /// </summary>
      private ToolDocument _toolDocument;
      /// <summary>
      /// Created on the first open or new tool and then reused for later documents;
      /// AssignToolDocumentDependencies re-points it rather than building another one.
      /// </summary>
      private ToolController _toolController;

      /// <summary>
      /// In run mode, an OnlinePageView built by CreatePageView; in design mode, the design
      /// surface's root component. It is null between DestroyPageView and the next creation.
      /// </summary>
      private OnlinePageView _pageView;
      /// <summary>
      /// Built lazily by the BindingCache property from the tool's file name and set back to null
      /// on close, so the next tool gets a cache of its own.
      /// </summary>
      private BindingCache _bindingCache;
      private DataLogProvider _dataLogProvider;
      private INetwork _network;
      private NetworkCollection _networks;
      private TrendView _trendView;
      /// <summary>
      /// Page to return to after the view changes or the connection drops. CurrentOnlineViewChanged
      /// uses it only if the new view still contains that page.
      /// </summary>
      private Page _lastVisiblePage;
      /// <summary>
      /// Plain delegate behind NetworkChanged; its custom add ignores duplicates and immediately
      /// calls the new subscriber.
      /// </summary>
      private Action<INetwork> _networkChanged;
      private NetworkSelectionViewModel _networkSelectionViewModel;
      private WinFormsDesignEnvironment _designEnvironment;
      private ToolDesignViewController _toolDesignViewController;
      private SaveValuesViewModel _saveValuesViewModel;
      private CurrentCommunicationsPanelViewModel _currentCommunicationsPanelViewModel;
      private string _mainWindowTitle;
      /// <summary>
      /// Set only inside SharedSerialHostActivationComplete. It gates CanConfigureConnection,
      /// saving settings from a device, and opening the startup file.
      /// </summary>
      private bool _sharedSerialHostActivated;
      private bool _canConfigureConnection;
      private bool _isConnected;
      private bool _toolOpen;
      private bool _designing;
      private bool _configuringConnection;
      private bool _canConfigureCommunications;
      private bool _configuringCommunications;
      /// <summary>
      /// Lets OnActivated do its one-time wiring; afterwards, activations go to
      /// MainWindow_Activated.
      /// </summary>
      private bool _isFirstActivation = true;
      /// <summary>
      /// Path given at launch. OpenFileOnStartup sets it to null after one attempt, so the file is
      /// opened at most once.
      /// </summary>
      private string _startupFileName;
      private IUserInteraction _userInteraction;
      /// <summary>
      /// Cursor over the current view's pages. GoToPage moves it, CurrentOnlineViewChanged replaces
      /// it, and ShowToolHomePage reads its Current when the home page is hidden.
      /// </summary>
      private PageCollectionEnumerator _pageCollectionEnumerator;

      public StartViewModel StartViewModel { get; private set; }

      /// <summary>
      /// Builds only what needs no window. MainWindow, the dispatcher and _userInteraction are not
      /// available until OnStartup and the first OnActivated.
      /// </summary>
      public App(IServiceContainer serviceContainer, string startupFileName)
      {
         _serviceContainer = serviceContainer;
         _startupFileName = startupFileName;
         _workspacePanel = new WorkspacePanel(this)
         {
            Dock = DockStyle.Fill
         };

         _sidDocumentAssigner = new SidDocumentAssigner(_serviceContainer);

         // These strings match this class's Delete, CanDelete, Cut, CanCutCopy, Copy, Paste and
         // CanPaste methods. The bindings are on the window only while
         // SetDesignerHandlesKeyboardInput(true) has them attached.
         _deleteCommandBinding.Executed = "Delete";
         _deleteCommandBinding.CanExecute = "CanDelete";

         _cutCommandBinding.Executed = "Cut";
         _cutCommandBinding.CanExecute = "CanCutCopy";

         _copyCommandBinding.Executed = "Copy";
         _copyCommandBinding.CanExecute = "CanCutCopy";

         _pasteCommandBinding.Executed = "Paste";
         _pasteCommandBinding.CanExecute = "CanPaste";

         // With no file name, the title is only the fixed prefix and the product name.
         SetMainWindowTitle(string.Empty);
         // The start panel gets delegates rather than this object, so its create, open and
         // settings actions route back into NewTool, OpenTool/OpenToolDocument,
         // SaveSettingsFromDevice and the settings methods here.
         StartViewModel = new StartViewModel(LicenseProvider, StartPanelCreateToolRequested, SaveSettingsFromDevice,
                                             OpenSettings, OpenSettingsFile, StartPanelOpenToolRequested);
         _serviceContainer.AddService(typeof(ISettingsActionService), this);
         _serviceContainer.AddService(typeof(IPagesService), this);
         _serviceContainer.AddService(typeof(IApplicationStateService), this);
         _serviceContainer.AddService(typeof (IDesignToolsFormService), this);
         // The culture comes from application properties. Later culture changes reload the current
         // page through LocalizationProvider_CurrentCultureChanged.
         LocalizationProvider.CurrentCulture = ApplicationProperties.Singleton.CurrentCulture;
         LocalizationProvider.LocalizationAddInFolderPath = ToolKitApplication.LocalizationAddInDirectory;
         LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
      }

      protected override void OnStartup(StartupEventArgs e)
      {
         // Wraps the startup thread's dispatcher. Networks, controllers and the re-posting in
         // OpenToolDocument use Synchronizer, so it must exist before OnActivated builds them.
         Synchronizer = new DispatcherISyncInvokeAdapter(System.Windows.Threading.Dispatcher.CurrentDispatcher);
         base.OnStartup(e);
      }

      protected override void OnActivated(EventArgs e)
      {
         base.OnActivated(e);
         // Activated fires every time the window gains focus; the setup below runs once.
         if (!_isFirstActivation)
         {
            return;
         }

         // The design environment needs MainWindow, which exists only once the window has been
         // shown.
         _designEnvironment = new WinFormsDesignEnvironment(this, MainWindow);
         WindowPositioner.Singleton.SetWindowPosition(MainWindow, ApplicationProperties.MainWindowPosition);
         MainWindow.DataContext = this;
         ((MainView)MainWindow).SetWorkspacePanel(_workspacePanel);

         // Any mouse press, resize or move of the main window clears ConfiguringConnection,
         // closing the connection configuration state.
         MainWindow.PreviewMouseDown += MainView_PreviewMouseDown;
         MainWindow.SizeChanged += MainView_SizeChanged;
         MainWindow.LocationChanged += MainView_LocationChanged;
         MainWindow.Closing += MainWindow_Closing;

         MainWindow.Activated += MainWindow_Activated;
         _isFirstActivation = false;
         // From here on, Wait, InformUser and the other user-interaction calls are usable. Code
         // running earlier would find _userInteraction null.
         _userInteraction = new WpfUserInteraction(MainWindow, ToolKitApplication.ProductName);
         _serviceContainer.AddService(typeof(WindowsManagerService), new WindowsManagerService(MainWindow));
         // SettingsManagerService is registered only here, and the private SettingsManagerService
         // property resolves through GetService, so settings operations depend on first activation
         // having run.
         _serviceContainer.AddService(typeof (SettingsManagerService),
                                      new SettingsManagerService(_designEnvironment, _userInteraction, this, MainWindow,
                                                                 Synchronizer));
         SettingsMenuViewModel = new SettingsMenuViewModel(MainWindow, _userInteraction, _serviceContainer);
         ToolsMenuViewModel = new ToolsMenuViewModel(MainWindow, this, _userInteraction, EnsureToolSaved);
         HelpMenuViewModel = new HelpMenuViewModel(MainWindow, _userInteraction, this);
         ViewMenuViewModel = new ViewMenuViewModel(MainWindow, this);
         DeviceMenuViewModel = new DeviceMenuViewModel(MainWindow, this);
         StatusBarViewModel = new MainViewStatusBarViewModel(this);
         FileMenuViewModel = new FileMenuViewModel(this);
         MainToolBarViewModel = new MainViewToolBarViewModel(this);
         PagesViewModel = new PagesViewModel(UserInteraction, this);
         PageHistoryViewModel = new PageHistoryViewModel(this);
         PageHistoryViewModel.HideAllHistoryRequested += HideAllHistory;

         // The startup file opens at the later of two events: here, if serial host activation
         // already finished, or in SharedSerialHostActivationComplete, which checks that
         // _userInteraction has been set.
         if (_startupFileName != null)
         {
            if (_sharedSerialHostActivated)
            {
               Dispatcher.BeginInvoke(new Action(OpenFileOnStartup));
            }
         }
      }

      #region KeyBindings
      /// <summary>
      /// Kept as fields so SetDesignerHandlesKeyboardInput can add and later remove the very same
      /// instances from MainWindow by reference.
      /// </summary>
      private readonly KeyBinding _deleteInputBinding = new KeyBinding(ApplicationCommands.Delete, new KeyGesture(Key.Delete));
      private readonly Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _deleteCommandBinding = new DataContextCommandBinding(ApplicationCommands.Delete);
      private readonly KeyBinding _cutInputBinding = new KeyBinding(ApplicationCommands.Cut, new KeyGesture(Key.X, ModifierKeys.Control));
      private readonly Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _cutCommandBinding = new DataContextCommandBinding(ApplicationCommands.Cut);
      private readonly KeyBinding _copyInputBinding = new KeyBinding(ApplicationCommands.Copy, new KeyGesture(Key.C, ModifierKeys.Control));
      private readonly Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _copyCommandBinding = new DataContextCommandBinding(ApplicationCommands.Copy);
      private readonly KeyBinding _pasteInputBinding = new KeyBinding(ApplicationCommands.Paste, new KeyGesture(Key.V, ModifierKeys.Control));
      private readonly Obtanix.ToolKit.WpfUtility.Commands.DataContextCommandBinding _pasteCommandBinding = new DataContextCommandBinding(ApplicationCommands.Paste);
      #endregion

      private void MainWindow_Activated(object sender, EventArgs e)
      {
         // _designEnvironment was created in the first OnActivated before this handler was
         // attached, so it is non-null here. Work happens only while the designer is loaded.
         if (!IsDesignEnvironmentLoaded)
         {
            return;
         }

         _designEnvironment.ChangeDesigningView(_userInteraction, _toolDocument.CurrentOnlineView);
         // The cast to the concrete UIService yields null if some other IUIService answers, and
         // then nothing is updated.
         var uiService = GetService(typeof(System.Windows.Forms.Design.IUIService)) as UIService;
         // ReSharper disable RedundantCheckBeforeAssignment
         if (uiService == null) return;
         uiService.UserInteraction = UserInteraction;
         uiService.OwnerWindow = new WindowWrapper(MainWindow);
         // ReSharper restore RedundantCheckBeforeAssignment
      }

      /// <summary>
      /// Three checks run in order: disconnect (may ask to save values), close settings editors,
      /// then close the tool (may ask to save). The first refusal cancels the window close and
      /// skips the rest.
      /// </summary>
      private void MainWindow_Closing(object sender, CancelEventArgs e)
      {
         if (!PromptAndDisconnect())
         {
            e.Cancel = true;
            return;
         }

         if (!SettingsManagerService.CloseSettingsEditors(true))
         {
            e.Cancel = true;
            return;
         }

         if (_toolDocument != null && !CloseToolDocument(true))
         {
            e.Cancel = true;
         }
      }

#pragma warning disable 0169
      /// <summary>
      /// Shows the About dialog first, then closes the main window when AboutViewModel reports
      /// IsPreliminaryExpired.
      /// </summary>
      private void EnforceProgramExpiration()
      {
         HelpMenuViewModel.ShowAbout();
         if (AboutViewModel.IsPreliminaryExpired)
         {
            Close();
         }
      }
#pragma warning restore 0169

      private void OpenFileOnStartup()
      {
         // Path.GetExtension keeps the dot, and string.Equals is case-sensitive here, so
         // "Pump.WTOOL" falls through to the unsupported-type trace.
         string extension = Path.GetExtension(_startupFileName);
         if (extension.Equals(".wtool") || extension.Equals(".wstool") || extension.Equals(".wprj"))
         {
            OpenToolDocument(_startupFileName);
         }
         else if (extension.Equals(".wset"))
         {
            OpenSettingsFile(_startupFileName);
         }
         else
         {
            Trace.WriteLine("OpenFile() called with unsupported file type: " + _startupFileName + ".");
         }
         // Cleared whatever the outcome, so a later activation completion cannot open the same
         // file again.
         _startupFileName = null;
      }

      private void MainView_LocationChanged(object sender, EventArgs e)
      {
         ConfiguringConnection = false;
      }

      private void MainView_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         ConfiguringConnection = false;
      }

      private void MainView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         ConfiguringConnection = false;
      }

      public void Close()
      {
         MainWindow.Close();
      }

      public ISynchronizeInvoke Synchronizer { get; private set; }

      /// <summary>
      /// The single connected network, or null. It is set by MakeInitialConnection and cleared by
      /// the disconnect and dispose handlers.
      /// </summary>
      public INetwork Network
      {
         get { return _network; }

         private set
         {
            _network = value;
            SignalPropertyChanged("Network");
         }
      }

      public event Action<INetwork> NetworkChanged
      {
         add
         {
            // A delegate already in the invocation list is not added twice; Array.IndexOf compares
            // by delegate equality.
            if (_networkChanged != null)
            {
               Delegate[] actionDelegates = _networkChanged.GetInvocationList();
               if (Array.IndexOf(actionDelegates, value) >= 0)
               {
                  return;
               }
            }

            _networkChanged += value;
            // A new subscriber is called at once with the current Network, which may be null, so
            // it starts in step without waiting for the next change.
            value(Network);
         }

         remove
         {
            _networkChanged -= value;
         }
      }

      public SettingsMenuViewModel SettingsMenuViewModel { get; private set; }
      public ToolsMenuViewModel ToolsMenuViewModel { get; private set; }
      public HelpMenuViewModel HelpMenuViewModel { get; private set; }
      public ViewMenuViewModel ViewMenuViewModel { get; private set; }
      public DeviceMenuViewModel DeviceMenuViewModel { get; private set; }
      public MainViewStatusBarViewModel StatusBarViewModel { get; private set; }
      public FileMenuViewModel FileMenuViewModel { get; private set; }
      public MainViewToolBarViewModel MainToolBarViewModel { get; private set; }
      public PagesViewModel PagesViewModel { get; private set; }
      public PageHistoryViewModel PageHistoryViewModel { get; private set; }

      public IUserInteraction UserInteraction
      {
         get { return _userInteraction; }
      }

      /// <summary>
      /// Called after connecting (with the new network) and after disposal (with null).
      /// </summary>
      private void NotifyNetworkChanged()
      {
         if (_networkChanged != null)
         {
            _networkChanged(Network);
         }
      }

      public void OpenTool()
      {
         // The dialog offers only .wtool and .wstool, although OpenToolDocument and
         // OpenFileOnStartup also accept .wprj.
         var openDialog = new Microsoft.Win32.OpenFileDialog
                          {
                             InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory,
                             Filter = "Tools (*.wtool; *.wstool)|*.wtool;*.wstool"
                          };

         var showDialog = openDialog.ShowDialog();
         // Returns only when ShowDialog gave a definite false. Trace: false gives HasValue true
         // and value false, so it returns; true continues; a null result has HasValue false and
         // also continues.
         if ((showDialog.GetValueOrDefault() == false) && (showDialog.HasValue != false))
         {
            return;
         }

         OpenToolDocument(openDialog.FileName);
      }

      /// <summary>
      /// Runs in two passes. If not yet waiting, it sets the wait cursor and wait state and
      /// re-posts itself through Synchronizer, so the load runs in a later dispatcher turn. If some
      /// other operation already has the interaction waiting, the load runs immediately in this
      /// call.
      /// </summary>
      public void OpenToolDocument(object fileName)
      {
         if (!((WpfUserInteraction)_userInteraction).IsWaiting)
         {
            _workspacePanel.Cursor = Cursors.WaitCursor;
            _userInteraction.Wait();
            // The object parameter lets this same method bind as an Action<String> for the re-post
            // and take the start panel's string argument.
            Synchronizer.BeginInvoke(new Action<String>(OpenToolDocument), new[] { fileName });
            return;
         }

         var openFileName = fileName as string;

         // This early return is outside the try, so the wait state and cursor have to be restored
         // here by hand.
         if ((_toolDocument != null) && !CloseToolDocument(true))
         {
            _userInteraction.StopWaiting();
            _workspacePanel.Cursor = Cursors.Default;
            return;
         }

         Trace.WriteLine("Opening tool:  " + openFileName);
         try
         {
            // Order matters. CreateToolDocument sets _toolDocument, which
            // AssignToolDocumentDependencies and the BindingCache property read. Designing = false
            // then runs GoToRunMode, building the page view that ShowToolHomePage navigates.
            CreateToolDocument(openFileName, Path.GetFileNameWithoutExtension(openFileName));
            AssignToolDocumentDependencies();
            _workspacePanel.Controls.Clear();
            Designing = false;
            ShowToolHomePage();

            SetMainWindowTitle(openFileName);

            ToolOpen = true;
            CanConfigureConnection = true;

            // The tool MRU list and the language prompt run only after a successful load.
            UpdateToolsMruMenu(openFileName);
            PromptForLanguageSelection();
         }
         catch (Exception e)
         {
            // Any failure resets the open and configure flags and the title, and reports the
            // message to the user; the exception is not rethrown.
            ToolOpen = false;
            CanConfigureConnection = false;
            SetMainWindowTitle(string.Empty);

            Trace.WriteLine(string.Format("Unable to open tool {0} : {1}", openFileName, e));
            UserInteraction.InformUser(null, "Unable to open file. " + e.Message);
         }
         finally
         {
            // Ensure UI is no longer locked          
            _userInteraction.StopWaiting();
            _workspacePanel.Cursor = Cursors.Default;
         }
      }

      /// <summary>
      /// The first call builds the controller and communications panel and subscribes to them once.
      /// Later calls re-point them at the new document and its binding cache, so the handlers are
      /// not attached again.
      /// </summary>
      private void AssignToolDocumentDependencies()
      {
         if (_toolController == null)
         {
            _toolController = new ToolController(MainWindow, _toolDocument, BindingCache, Networks, Synchronizer, _userInteraction,
                                                  _serviceContainer);
            _toolController.CommunicationStatusChanged += _networkUI_CommunicationStatusChanged;

            CurrentCommunicationsPanelViewModel = new CurrentCommunicationsPanelViewModel(Networks, BindingCache, this, UserInteraction, Synchronizer, _toolController);
            CurrentCommunicationsPanelViewModel.DeviceDisconnectionRequested += _networkUI_SessionDisconnectRequested;
         }
         else
         {
            _toolController.ToolDocument = _toolDocument;
            _toolController.Refresh(BindingCache);
            CurrentCommunicationsPanelViewModel.BindingCache = BindingCache;
         }

         // Each document gets its own DataLogProvider and its own CurrentOnlineViewChanged
         // subscription; CloseToolDocument disposes the provider and detaches that subscription.
         SettingsManagerService.ToolDocument = _toolDocument;
         

         // The document is passed for both of the first two constructor parameters.
         // DataLoggingToFileChanged carries the provider's state into DataLoggingState.
         _dataLogProvider = new DataLogProvider(_toolDocument, _toolDocument, this, DataLoggingToFileChanged);
         _toolDocument.CurrentOnlineViewChanged += CurrentOnlineViewChanged;
      }

     public CurrentCommunicationsPanelViewModel CurrentCommunicationsPanelViewModel
      {
         get { return _currentCommunicationsPanelViewModel; }
         private set
         {
            _currentCommunicationsPanelViewModel = value;
            SignalPropertyChanged("CurrentCommunicationsPanelViewModel");
         }
      }

      /// <summary>
      /// Closes any open tool first. Unlike opening, a new tool starts in design mode, because
      /// Designing is set true below.
      /// </summary>
      public void NewTool()
      {
         if ((_toolDocument != null) && !CloseToolDocument(true))
         {
            return;
         }

         Trace.WriteLine("Creating a new tool.");
         try
         {
            _userInteraction.Wait();
            var sidDocument = SelectSidSpecificationDocument("Select the Service Interface Definition (SID) Specification to associate with the tool.");
            // Cancelling the SID selection returns with nothing created; the finally block still
            // ends the wait state.
            if (sidDocument == null)
            {
               return;
            }

            // Both the switch to design mode and the CurrentOnlineViewChanged call reach the page
            // view; _pageView must exist by the time NavigationHistory.Clear runs.
            _toolDocument = new ToolDocument(sidDocument);
            AssignToolDocumentDependencies();
            Designing = true;
            ToolOpen = true;
            CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
            CanConfigureConnection = true;
            _pageView.NavigationHistory.Clear();
            ShowToolHomePage();
            _toolController.ToolDocument = _toolDocument;
            _toolController.Refresh(BindingCache);
            SignalToolOpened(_toolDocument);
         }
         catch (Exception ex)
         {
            // A half-built document is closed without any save or disconnect prompt before the
            // error is reported.
            if (_toolDocument != null)
            {
               CloseToolDocument(false);
            }
            Trace.WriteLine(string.Format("Unable to create tool: {0}", ex));
            UserInteraction.InformUser(null, "Unable to create tool: " + ex.Message);
         }
         finally
         {
            _userInteraction.StopWaiting();
         }
      }

      public bool CanAlwaysExecute()
      {
         return true;
      }

      public void CloseTool()
      {
         CloseToolDocument(true);
      }

      /// <summary>
      /// Expects an open tool. It returns false, leaving the tool open, if the user cancels at any
      /// prompt. Teardown starts only after the save prompt (shown only when changed and a
      /// developer license is authorized), the disconnect prompt and the settings editors have all
      /// agreed.
      /// </summary>
      private bool CloseToolDocument(bool promptUserToSaveChanges)
      {
         if (promptUserToSaveChanges && _toolDocument.HasChanged && LicenseProvider.IsDeveloperLicenseAuthorized)
         {
            var result = MessageBox.Show(MainWindow, "Do you want to save changes to the current tool?",
               ToolKitApplication.ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Cancel)
            {
               return false;
            }

            // Trace: the user answers Yes, Save opens the Save As dialog, and the user cancels it;
            // Save returns Cancel, so the close is refused.
            if ((result == MessageBoxResult.Yes) && (Save() == MessageBoxResult.Cancel))
            {
               return false;
            }
         }

         // With promptUserToSaveChanges false, as in NewTool's failure path, the network
         // connection is left as it is.
         if (promptUserToSaveChanges)
         {
            if (!PromptAndDisconnect())
               return false;
         }

         // The editors are closed with false here, unlike the true passed from MainWindow_Closing;
         // refusal still stops the close.
         if (!SettingsManagerService.CloseSettingsEditors(false))
         {
            return false;
         }

         // Leaving design mode first runs GoToRunMode, which unloads the design environment before
         // the document is disposed; the runtime page view it builds is destroyed just below.
         Designing = false;

         if (_pageView != null)
         {
            DestroyPageView();
         }

         if (_trendView != null)
         {
            _trendView.Close();
         }

         // Detached before disposal. AssignToolDocumentDependencies attaches it again for the next
         // document.
         _toolDocument.CurrentOnlineViewChanged -= CurrentOnlineViewChanged;

         if (_dataLogProvider != null)
         {
            _dataLogProvider.Dispose();
            _dataLogProvider = null;
         }

         _toolDocument.Dispose();
         _toolDocument = null;
         // Pairs with the resources folder that CreateToolDocument set for this tool.
         LocalizationProvider.Clear();

         if (_toolDocumentClosed != null)
         {
            _toolDocumentClosed();
         }

         // Resets view, history, settings and communications state so nothing still refers to the
         // disposed document.
         _lastVisiblePage = null;
         PageHistoryViewModel.PageHistory = null;
         PageHistoryViewModel.Pages = null;
         SettingsManagerService.ToolDocument = null;
         CurrentCommunicationsPanelViewModel.Refresh(null);

         ToolOpen = false;
         SignalPropertyChanged("ViewSelected");
         CanConfigureConnection = false;
         DataLoggingState = DataLog.LoggingState.NotLogging;
         SetMainWindowTitle(string.Empty);
         HideAllHistory();
         _workspacePanel.Controls.Clear();
         StartViewModel.PopulateFileLists();
         // Cleared so the next tool builds a binding cache from its own file name.
         _bindingCache = null;
         return true;
      }

      public bool CanCloseTool()
      {
         return _toolDocument != null;
      }

      /// <summary>
      /// A null or empty path, such as a cancelled prompt, does nothing.
      /// </summary>
      public void OpenSettings()
      {
         var filePath = SettingsManagerService.PromptForSettingsFile(new WindowWrapper(MainWindow));

         if (String.IsNullOrEmpty(filePath)) return;
         OpenSettingsFile(filePath);
      }

      /// <summary>
      /// After the editor call returns, the file is added to the settings MRU list and the start
      /// panel's file lists are refreshed.
      /// </summary>
      public void OpenSettingsFile(object settingFileName)
      {
         SettingsManagerService.EditSettingsFile(new WindowWrapper(MainWindow), MainWindow, settingFileName as string);
         UpdateSettingsMruMenu(settingFileName as string);
         StartViewModel.PopulateFileLists();
      }

      /// <summary>
      /// Settings files cannot be created or edited while the tool is in design mode.
      /// </summary>
      public bool CanCreateOrEditSettings()
      {
         return !Designing;
      }

      public bool CanConfigureConnection
      {
         // ANDed with host activation. Example: setting true before activation still reads false,
         // until SharedSerialHostActivationComplete raises a change and bindings read it again as
         // true.
         get { return _sharedSerialHostActivated && _canConfigureConnection; }
         set
         {
            _canConfigureConnection = value;
            SignalPropertyChanged("CanConfigureConnection");
         }
      }

      public bool CanConfigureCommunications
      {
         get { return _canConfigureCommunications; }

         private set
         {
            _canConfigureCommunications = value;
            // Turning permission off also clears ConfiguringCommunications, so the two never read
            // as (false, true).
            if (!_canConfigureCommunications)
            {
               ConfiguringCommunications = false;
            }
            SignalPropertyChanged("CanConfigureCommunications");
         }
      }

      public bool ConfiguringCommunications
      {
         get { return _configuringCommunications; }
         set
         {
            _configuringCommunications = value;
            SignalPropertyChanged("ConfiguringCommunications");
         }
      }

      /// <summary>
      /// The result is dropped; the user can still cancel through the save-values prompt.
      /// </summary>
      public void Disconnect()
      {
         PromptAndDisconnect();
      }

      public bool CanDisconnect()
      {
         return IsConnected;
      }

      public void SaveValues()
      {
         // _saveValuesViewModel exists only while connected: MakeInitialConnection creates it and
         // _network_Disposed disposes it. CanSaveValues guards for null.
         _saveValuesViewModel.SaveValues();
      }

      public bool CanSaveValues
      {
         get
         {
            return _saveValuesViewModel != null && _saveValuesViewModel.CanSaveValues;
         }
      }

      /// <summary>
      /// Runs the firmware loading wizard. With no network, or a network with no connected devices,
      /// it uses a standalone updater (disconnecting in the second case). With connected devices,
      /// it suspends communications and hands the network to the updater. Credentials are
      /// snapshotted first and given back to the controller afterwards.
      /// </summary>
      public void LoadApplication()
      {
         var wizardUI = new WizardUI("Load Application", Properties.Resources.LoadApplication_48x48);
         FirmwareUpdater firmwareUpdater;
         var securityCredentials = CreateSecurityCredentials();
         if (_network != null)
         {
            if (_network.ConnectedDeviceCount == 0)
            {
               _network.Disconnect();
               firmwareUpdater = new FirmwareUpdater(wizardUI, Synchronizer, this);
            }
            else
            {
               _network.SuspendCommunications();
               firmwareUpdater = new FirmwareUpdater(wizardUI, _network, Synchronizer, this);
            }
         }
         else
         {
            firmwareUpdater = new FirmwareUpdater(wizardUI, Synchronizer, this);
         }
         // Status text is pinned for the wizard's duration; RestoreCommunicationsUpdateListening
         // releases it at the end.
         StatusBarViewModel.SetCommunicationsTextAndIgnoreUpdates("Loading Application");
         firmwareUpdater.InitialDirectory = ApplicationProperties.Singleton.ApplicationFileDirectory;
         // The nested usings dispose the updater, then the wizard, once the modal dialog closes.
         using (wizardUI)
         {
            using (firmwareUpdater)
            {
               wizardUI.ShowDialog(new WindowWrapper(MainWindow));
            }
         }
         if (_network != null)
         {
            _toolController.SecurityCredentials = securityCredentials;
            _network.RestoreCommunications();
            // If the load left no sessions, a fresh connection is started; failures are reported
            // through _network_ConnectFailed.
            if (_network.Sessions.Length == 0)
            {
               _network.Connect(true, s => _network_ConnectFailed(s));
            }
         }
         StatusBarViewModel.RestoreCommunicationsUpdateListening();
      }

      public bool SharedSerialHostActivated()
      {
         return _sharedSerialHostActivated;
      }

      public void ShowAllHistory()
      {
         AllHistoryShowing = true;
      }

      public bool CanShowAllHistory()
      {
         return !AllHistoryShowing;
      }

      /// <summary>
      /// The flag lives in PageHistoryViewModel; this wrapper adds the change notification for
      /// bindings on this object.
      /// </summary>
      public bool AllHistoryShowing
      {
         get
         {
            return PageHistoryViewModel.AllHistoryShowing;
         }

         private set
         {
            PageHistoryViewModel.AllHistoryShowing = value;
            SignalPropertyChanged("AllHistoryShowing");
         }
      }

      private void HideAllHistory()
      {
         AllHistoryShowing = false;
      }

      public bool ToolOpen
      {
         get { return _toolOpen; }

         // Also requeries commands, since CanSaveTool and other Can* checks depend on whether a
         // tool is open.
         private set
         {
            _toolOpen = value;
            SignalPropertyChanged("ToolOpen");
            CommandManager.InvalidateRequerySuggested();
         }
      }

      public bool ViewSelected
      {
         // Computed, with no backing field, so CloseToolDocument and CurrentOnlineViewChanged
         // raise "ViewSelected" explicitly.
         get { return (_toolDocument != null && _toolDocument.CurrentOnlineView != null) ; }
      }

      /// <summary>
      /// The mode switch runs on every set, even when the value is unchanged. Setting false expects
      /// an open tool, since it refreshes the current view.
      /// </summary>
      public bool Designing
      {
         get { return _designing; }
         set
         {
            _designing = value;

            try
            {
               _userInteraction.Wait();
               if (!_designing)
               {
                  GoToRunMode();
                  CurrentOnlineViewChanged(_toolDocument.CurrentOnlineView);
               }
               else
               {
                  // GoToDesignMode may itself set Designing to false when settings editors refuse
                  // to close. That nested set switches to run mode and notifies, and this outer
                  // finally then notifies again with _designing already false.
                  GoToDesignMode();
               }
            }
            finally
            {
               _userInteraction.StopWaiting();
               SignalPropertyChanged("Designing");
            }
         }
      }

      public string ApplicationHelpFileName
      {
         get
         {
            // Example: a process at D:\Apps\Kit.exe whose entry assembly is named Kit gives
            // D:\Apps\Kit.chm.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) +
                   "\\" + System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".chm";
         }
      }

      public ToolDocument ToolDocument
      {
         get { return _toolDocument; }
      }

      public bool IsToolHelpAvailable
      {
         get
         {
            // True only when the tool names a help file and that file exists on disk next to the
            // tool file; ToolHelpFilePath returns an empty string otherwise.
            return _toolDocument != null && _toolDocument.HelpFileName != null &&
                   File.Exists(BuildToolHelpFileName());
         }
      }

      public string ToolHelpFilePath
      {
         get
         {
            if (IsToolHelpAvailable)
            {
               return BuildToolHelpFileName();
            }
            return String.Empty;
         }
      }

      private string BuildToolHelpFileName()
      {
         // Example: FileName D:\Tools\Pump.wtool with HelpFileName Pump.chm gives
         // D:\Tools\Pump.chm.
         return Path.GetDirectoryName(ToolDocument.FileName) + "\\" + ToolDocument.HelpFileName;
      }

      private void SignalPropertyChanged(string propertyName)
      {
         // Raises PropertyChanged on the calling thread with this object as sender.
         if (_propertyChanged == null) return;
         _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      public bool IsConnected
      {
         get { return _isConnected; }

         // Also requeries commands, since CanDisconnect reads IsConnected.
         private set
         {
            _isConnected = value;
            SignalPropertyChanged("IsConnected");
            CommandManager.InvalidateRequerySuggested();
         }
      }

      public bool ConfiguringConnection
      {
         get { return _configuringConnection; }

         set
         {
            // A request to open, with no network, UseDefaultPort on and the saved port present in
            // Networks, connects to that port at once. It then returns without changing
            // _configuringConnection or raising a change.
            if (value)
            {
               if (Network == null &&
                   ApplicationProperties.Singleton.UseDefaultPort &&
                   Networks.Contains(ApplicationProperties.Singleton.DefaultComPort))
               {
                  ConfiguringCommunications = true;
                  CanConfigureCommunications = true;
                  MakeInitialConnection(Networks[ApplicationProperties.Singleton.DefaultComPort]);
                  value = false;
                  return;
               }
               else
               {
                  // While the connection UI is open, the designer's Delete/Cut/Copy/Paste bindings
                  // are removed so keystrokes there are not taken as editing commands; closing it
                  // in design mode attaches them again.
                  SetDesignerHandlesKeyboardInput(false);
               }
            }
            else if (Designing)
            {
               SetDesignerHandlesKeyboardInput(true);
            }

            _configuringConnection = value;
            SignalPropertyChanged("ConfiguringConnection");
         }
      }

      public NetworkSelectionViewModel NetworkSelectionViewModel
      {
         get { return _networkSelectionViewModel; }
         set
         {
            _networkSelectionViewModel = value;
            SignalPropertyChanged("NetworkSelectionViewModel");
         }
      }

      public string MainWindowTitle
      {
         get { return _mainWindowTitle; }
         private set
         {
            _mainWindowTitle = value;
            SignalPropertyChanged("MainWindowTitle");
         }
      }

      private ApplicationProperties ApplicationProperties
      {
         // Resolved through GetService on every access. Inside this class,
         // ApplicationProperties.Singleton binds to the type's static member under C#'s rule for a
         // property named like its type.
         get { return (ApplicationProperties)GetService(typeof(ApplicationProperties)); }
      }

      private BindingCache BindingCache
      {
         get
         {
            if (_bindingCache == null)
            {
               // Example: a tool at D:\Tools\Pump.wtool gets its cache at D:\Tools\Pump.wbind.
               _bindingCache = new BindingCache(Path.ChangeExtension(_toolDocument.FileName, ".wbind"));
            }
            return _bindingCache;
         }
      }

      public NetworkCollection Networks
      {
         get
         {
            if (_networks == null)
            {
               // Built on first use from the shared serial client; it needs Synchronizer to have
               // been set in OnStartup.
               _networks = NetworkCollection.CreateNetworks(Synchronizer, ToolKitApplication.Singleton.SharedSerialClient, this);
            }
            return _networks;
         }
      }

      public bool IsDesignEnvironmentLoaded
      {
         // Dereferences _designEnvironment, which exists only after the first OnActivated.
         get { return _designEnvironment.IsLoaded; }
      }

      private SettingsManagerService SettingsManagerService
      {
         get { return (SettingsManagerService) GetService(typeof (SettingsManagerService)); }
      }

      private void UpdateToolsMruMenu(string toolDocumentFileName)
      {
         UpdateMruList(toolDocumentFileName, ApplicationProperties.ToolMRUList, ApplicationProperties.ToolMruCount.Value);
         FileMenuViewModel.ToolMruMenuViewModel.MruList = ApplicationProperties.ToolMRUList;
         FileMenuViewModel.ToolMruMenuViewModel.DisplayableCount = ApplicationProperties.ToolMruCount.Value;
      }

      private void UpdateSettingsMruMenu(string settingsFileName)
      {
         UpdateMruList(settingsFileName, ApplicationProperties.SettingsMRUList, ApplicationProperties.SettingsMruCount.Value);
         SettingsMenuViewModel.SettingsMruMenuViewModel.MruList = ApplicationProperties.SettingsMRUList;
         SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = ApplicationProperties.SettingsMruCount.Value;
      }

      private void UpdateMruList(string newMruItem, StringCollection mruList, int mruCount)
      {
         // StringCollection compares strings case-sensitively, so paths differing only in letter
         // case become separate entries.
         if (mruList.Contains(newMruItem))
         {
            mruList.Remove(newMruItem);
         }

         // Example with mruCount 3: [B, A, C] plus A becomes [A, B, C]; then adding D gives [D, A,
         // B, C], and RemoveAt(3) trims it to [D, A, B]. A count of 0 empties the list, new item
         // included.
         mruList.Insert(0, newMruItem);

         while (mruList.Count > mruCount)
         {
            mruList.RemoveAt(mruCount);
         }
      }

   private void ShowToolHomePage()
   {
     // With the home page visible, it is the first page shown.
     if (!_toolDocument.HideHomePage)
     {
       GoToPage(_toolDocument.ToolHomePage);
       return;
     }

     // Otherwise the first online view is selected if none is. OnlineViews must hold at least one
     // view, and _pageCollectionEnumerator must already be positioned for the view.
     if (_toolDocument.CurrentOnlineView == null)
     {
       _toolDocument.CurrentOnlineView = _toolDocument.OnlineViews[0];
     }
       GoToPage(_pageCollectionEnumerator.Current);
   }

      private void CreateToolDocument(string toolFileName, string defaultToolName)
      {
         try
         {
            // A sealed tool is tried first. An ArgumentException from SealedToolDocument.Open is
            // taken to mean "not sealed" and triggers the plain open; any other exception goes to
            // the caller's catch.
            var sealedToolDocument = SealedToolDocument.Open(toolFileName, defaultToolName);
            _toolDocument = sealedToolDocument.ToolDocument;
            _toolDocument.FileName = toolFileName;
            // Opened listeners receive the sealed wrapper on this path and the plain document on
            // the fallback path.
            SignalToolOpened(sealedToolDocument);
         }
         catch (ArgumentException)
         {
            _toolDocument = ToolDocument.Open(toolFileName, defaultToolName);
            _toolDocument.FileName = toolFileName;
            SignalToolOpened(_toolDocument);
         }

         //Set LocalizationProvider
         LocalizationProvider.ResourcesFolder = new DirectoryInfo(toolFileName + ".Resources");
         // Resources live in a folder named after the full file name, e.g. Pump.wtool.Resources
         // beside Pump.wtool.
         LocalizationProvider.UpdateResourceSet();
      }

      private void SignalToolOpened(object toolFile)
      {
         if (_toolDocumentOpened != null)
         {
            _toolDocumentOpened(toolFile);
         }
      }

      public DataLog.LoggingState DataLoggingState
      {
         get { return _dataLoggingState; }

         set
         {
            _dataLoggingState = value;
            SignalPropertyChanged("DataLoggingState");
         }
      }

      private void DataLoggingToFileChanged(DataLog.LoggingState loggingState)
      {
         DataLoggingState = loggingState;
      }

      private IApplicationProtocolFactory GetApplicationProtocolFactory()
      {
         if (_network == null)
         {
            return null;
         }
         return _network.ApplicationProtocolFactory;
      }

      private void GoToRunMode()
      {
         // Order: close settings editors (the result is not checked), unload the designer and its
         // page view, drop the home page from online views, build the runtime page view, restore
         // the settings MRU count that design mode set to 0, release the keyboard bindings, and
         // stop the SID directory handler that LoadDesignEnvironment attached.
         SettingsManagerService.CloseSettingsEditors(false);
         DestroyDesignMode();
         _toolDocument.ExcludeHomePageFromOnlineViews();
         CreatePageView();
         SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = ApplicationProperties.SettingsMruCount.Value;
         SetDesignerHandlesKeyboardInput(false);
         ApplicationProperties.Singleton.SidFileDirectoriesChanged -= SidFileDirectoriesChanged;
      }

      /// <summary>
      /// Snapshots the last login credentials of sessions that logged in with credentials, keyed by
      /// device id and SID specification. It returns null when there is no network or nothing to
      /// keep; Dictionary.Add throws if two sessions share the same key.
      /// </summary>
      private Dictionary<DeviceIdAndSidSpecification, object> CreateSecurityCredentials()
      {
         if (_network == null)
         {
            return null;
         }
         var securityCredentials = new Dictionary<DeviceIdAndSidSpecification, object>();
         foreach (var session in _network.Sessions)
         {
            if (session.IsLoggedInWithCredentials)
            {
               securityCredentials.Add(new DeviceIdAndSidSpecification(session.DeviceId, session.SidDocument.Specification), session.Security.LastLoginCredentials);
            }
         }
         return securityCredentials.Count > 0 ? securityCredentials : null;
      }

      /// <summary>
      /// Factory for the worker run inside a settings wizard. The worker is disposed when the
      /// wizard closes.
      /// </summary>
      private delegate IDisposable SettingsAction(WizardUI wizardUI, ISynchronizeInvoke syncObj);
      public void RunSettingsSaveAction(string statusText, string procedureTitle, Image procedureImage)
      {
         RunSettingsAction(
            delegate (WizardUI wizardUI, ISynchronizeInvoke syncObj)
               {
                  // Bound to _network as it is when the wizard opens, which may be null when not
                  // connected.
                  return new SettingsSaver(wizardUI, _network, this, Synchronizer);
               },
            statusText, procedureTitle, procedureImage);
      }

      public void RunSettingsLoadAction(string statusText, string procedureTitle, Image procedureImage)
      {
         RunSettingsAction(
            delegate(WizardUI wizardUI, ISynchronizeInvoke syncObj)
            {
               return new SettingsLoader(wizardUI, _network, this, Synchronizer);
            },
            statusText, procedureTitle, procedureImage);
      }

      /// <summary>
      /// Shared by save and load. With a network, the user may first cancel to keep unsaved values;
      /// otherwise credentials are snapshotted and communications suspended around the modal
      /// wizard. Afterwards, communications resume, and if no sessions survived, the disconnect
      /// handler runs so state matches.
      /// </summary>
      private void RunSettingsAction(SettingsAction settingsAction, string statusText, string procedureTitle, Image procedureImage)
      {
         Dictionary<DeviceIdAndSidSpecification, object> securityCredentials = null;
         if (_network != null)
         {
            // _saveValuesViewModel is created together with the connection in
            // MakeInitialConnection, so it is present whenever _network is.
            if (!_saveValuesViewModel.PromptToSaveValuesAndContinue())
            {
               return;
            }
            securityCredentials = CreateSecurityCredentials();
            _network.SuspendCommunications();
         }
         StatusBarViewModel.SetCommunicationsTextAndIgnoreUpdates(statusText);
         using (var wizardUI = new WizardUI(procedureTitle, procedureImage))
         {
            using (settingsAction(wizardUI, Synchronizer))
            {
               wizardUI.ShowDialog(new WindowWrapper(MainWindow));
            }
         }
         if (_network != null)
         {
            _toolController.SecurityCredentials = securityCredentials;
            _network.RestoreCommunications();
            if (_network.Sessions.Length == 0)
            {
               _network_Disconnected(_network);
            }
         }
         StatusBarViewModel.RestoreCommunicationsUpdateListening();
      }

      /// <summary>
      /// Replaces any existing page view. A null CurrentOnlineView is allowed; the history panel
      /// then gets no page list.
      /// </summary>
      private void CreatePageView()
      {
         if (_pageView != null)
         {
            DestroyPageView();
         }
         _pageView = new OnlinePageView(_toolDocument.CurrentOnlineView, this);
         PageHistoryViewModel.PageHistory = _pageView.NavigationHistory;
         if (_toolDocument.CurrentOnlineView != null)
         {
            PageHistoryViewModel.Pages = _toolDocument.CurrentOnlineView.Pages;
         }
         _toolDocument.InitializePageView(_pageView);
         // Both ReloadPage subscriptions are removed again by DestroyPageView.
         _toolDocument.SharingUpdated += _pageView.ReloadPage;
         LicenseProvider.LicenseAuthorizationChanged += _pageView.ReloadPage;
         _workspacePanel.Controls.Add(_pageView);
      }

      private void GoToDesignMode()
      {
         try
         {
            _userInteraction.Wait();
            // If settings editors refuse to close, the nested set of Designing to false returns
            // the tool to run mode.
            if (!SettingsManagerService.CloseSettingsEditors(false))
            {
               Designing = false;
               return;
            }
            HideAllHistory();
            _workspacePanel.Controls.Clear();
            // The runtime view's current page becomes the designer's starting page; the view is
            // saved and cleared before disposal.
            Page defaultPage = null;
            if (_pageView != null)
            {
               defaultPage = _pageView.CurrentPage;
               SavePageViewState();
               DestroyPageView();
            }

            if (_toolDocument.CurrentOnlineView != null)
            {
               LoadDesignEnvironment(defaultPage);
               SetDesignerHandlesKeyboardInput(true);
            }
            else
            {
               // With no view selected, the first online view is chosen instead of loading the
               // designer here.
               _toolDocument.CurrentOnlineView = _toolDocument.OnlineViews[0];
            }

            _toolDesignViewController = new ToolDesignViewController(MainWindow, this, this, _toolDocument);
            ShowDesignToolsWindow();

            // A display count of 0 hides the settings MRU entries while designing; GoToRunMode
            // restores the configured count.
            SettingsMenuViewModel.SettingsMruMenuViewModel.DisplayableCount = 0;
         }
         finally
         {
            _userInteraction.StopWaiting();
         }
      }

      private void DestroyDesignMode()
      {
         // The designer and its page view are unloaded only when the designer is loaded; history
         // is hidden and the workspace cleared in either case.
         if (IsDesignEnvironmentLoaded)
         {
            if (_pageView != null)
            {
               SavePageViewState();
               DestroyPageView();
            }
            _designEnvironment.Unload();
            _toolDocument.ServiceProvider = null;
            if (_toolDesignViewController != null)
            {
               _toolDesignViewController.Dispose();
               _toolDesignViewController = null;
            }
         }
         HideAllHistory();
         _workspacePanel.Controls.Clear();
      }

      private ISidDocumentProvider SidDocumentProvider
      {
         get { return (ISidDocumentProvider) GetService(typeof (ISidDocumentProvider)); }
      }

      private void SavePageViewState()
      {
         // Save runs before Clear so the page view's edits are kept before its contents are
         // emptied and it is disposed.
         _pageView.Save();
         _pageView.Clear();
      }

      private void LoadDesignEnvironment(Page defaultPage)
      {
         // Does nothing if the designer is already loaded, so repeated view changes in design mode
         // do not reload it.
         if (IsDesignEnvironmentLoaded)
         {
            return;
         }
         _designEnvironment.Load(new UIService(new WindowWrapper(MainWindow), UserInteraction));
         _workspacePanel.Controls.Add(_designEnvironment.DesignSurface);
         _designEnvironment.DesignSurface.Dock = DockStyle.Fill;
         // The reverse of ExcludeHomePageFromOnlineViews in GoToRunMode, so the home page is among
         // the design pages.
         _toolDocument.IncludeHomePageInOnlineViews();
         // In design mode the page view is the design surface's root component, not a new
         // OnlinePageView.
         _pageView = _designEnvironment.GetRootComponent() as OnlinePageView;
         _pageView.View = _toolDocument.CurrentOnlineView;
         _pageView.NetworkProvider = this;
         PageHistoryViewModel.PageHistory = _pageView.NavigationHistory;
         PageHistoryViewModel.Pages = _toolDocument.CurrentOnlineView.Pages;
         _toolDocument.SharingUpdated += _pageView.ReloadPage;
         LicenseProvider.LicenseAuthorizationChanged += _pageView.ReloadPage;
         _toolDocument.InitializePageView(_pageView);
         // Registered so components on the design surface can resolve pages, network, settings
         // pages and licensing through the designer.
         _designEnvironment.AddService(typeof(IPagesService), this);
         _designEnvironment.AddService(typeof(INetworkProvider), this);
         _designEnvironment.AddService(typeof(ISettingsPagesService), _toolDocument);
         _designEnvironment.AddService(typeof(ILicenseProvider), LicenseProvider);

         if (defaultPage != null)
         {
            GoToPage(defaultPage);
         }
         // From here on, changes to the SID directories reassign SID documents; GoToRunMode
         // detaches this handler.
         ApplicationProperties.Singleton.SidFileDirectoriesChanged += SidFileDirectoriesChanged;
         _sidDocumentAssigner.AssignSidDocuments(MainWindow, _userInteraction, _toolDocument);
      }

      /// <summary>
      /// Example: "C:\Tools\Pump.wtool" gives "Pump.wtool - Obtanix " plus the product name, and an
      /// empty name gives "Obtanix " plus the product name.
      /// </summary>
      private void SetMainWindowTitle(string filename)
      {
         // Each of the three assignments raises a change notification, so bindings may briefly see
         // an empty or partial title.
         MainWindowTitle = string.Empty;
         if (!string.IsNullOrEmpty(filename))
         {
            MainWindowTitle = Path.GetFileName(filename) + " - ";
         }
         MainWindowTitle = MainWindowTitle + "Obtanix " + ToolKitApplication.ProductName;
      }

      public bool IsToolOpen()
      {
         return _toolDocument != null;
      }

      public void PromptForLanguageSelection()
      {
         //Skip if multiple language resources are not available.
         //Skip if the user has already been prompted to set the culture.
         if (!LocalizationProvider.ResourceLocalesAvailable ||
             ApplicationProperties.Singleton.UserPromptedToSetCurrentCulture)
         {
            return;
         }

         var languageSelectionViewModel =
            new LanguageSelectionViewModel(new LanguageSelectionView(), MainWindow);
         if (languageSelectionViewModel.ShowDialog().Approved)
         {
            languageSelectionViewModel.AssignSelectedLanguage();
         }

         ApplicationProperties.Singleton.UserPromptedToSetCurrentCulture = true;
      }

      public void SaveTool()
      {
         Save();
      }

      public bool CanSaveTool()
      {
         // Sealed tools cannot be saved; sealing is detected by the container's
         // ISidDocumentProvider being a SealedToolDocument, queried directly rather than through
         // GetService.
         return ToolOpen && !(_serviceContainer.GetService(typeof(ISidDocumentProvider)) is SealedToolDocument);
      }

      public void SaveToolAs()
      {
         SaveAs();
      }

      private MessageBoxResult Save()
      {
         // A tool with no file name, or one loaded from .wprj, goes through Save As, so project
         // files are written out as .wtool.
         if ((_toolDocument.FileName == null) || _toolDocument.FileName.EndsWith(".wprj"))
         {
            return SaveAs();
         }

         // OK on a completed write, Cancel otherwise; CloseToolDocument and EnsureToolSaved treat
         // Cancel as "stop". Unlike SaveAs, this path leaves the title and MRU list unchanged.
         if (SaveToolDocument(_toolDocument.FileName))
         {
            return MessageBoxResult.OK;
         }

         return MessageBoxResult.Cancel;
      }

      private MessageBoxResult SaveAs()
      {
         var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                              {
                                 Filter = "Tools (*.wtool)|*.wtool",
                                 Title = "Save"
                              };

         if (_toolDocument.FileName != null)
         {
            if (_toolDocument.FileName.EndsWith(".wprj"))
            {
               // Example: D:\Tools\Pump.wprj is suggested as D:\Tools\Pump.wtool; Replace changes
               // every ".wprj" in the path, not only the extension.
               saveFileDialog.FileName = _toolDocument.FileName.Replace(".wprj", ".wtool");
            }
            else
            {
               saveFileDialog.FileName = _toolDocument.FileName;
            }
         }
         else
         {
            saveFileDialog.InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory;
         }

         var showDialog = saveFileDialog.ShowDialog();
         if ((showDialog.GetValueOrDefault() == false) && (showDialog.HasValue != false))
         {
            return MessageBoxResult.Cancel;
         }

         if (!SaveToolDocument(saveFileDialog.FileName))
         {
            return MessageBoxResult.Cancel;
         }
         // Title and MRU list change only after the write succeeds.
         SetMainWindowTitle(saveFileDialog.FileName);
         UpdateToolsMruMenu(saveFileDialog.FileName);
         return MessageBoxResult.OK;   
      }

      public void CreateSealedTool()
      {
         if (_toolDocument == null)
         {
            return;
         }
         // Unsaved changes must be saved first; answering No, or a failed or cancelled save, stops
         // sealing.
         if (EnsureToolSaved("Create a sealed tool") == MessageBoxResult.Cancel)
         {
            return;
         }

         UserInteraction.Wait();
         try
         {
            var deploymentView = new ToolDeploymentView();
            var deploymentViewModel = new ToolDeploymentViewModel(deploymentView, MainWindow, _toolDocument, this, _userInteraction);
            deploymentViewModel.ShowDialog();
         }
         finally
         {
            UserInteraction.StopWaiting();
         }
      }

      private bool SaveToolDocument(string fileName)
      {
         // A read-only target is refused before any backup or write is attempted.
         if (WarnReadOnlyFile(fileName))
         {
            return false;
         }

         Trace.WriteLine("Saving tool:  " + fileName);
         // The existing file is backed up so a failed write can be undone. On any exception, the
         // partial file is deleted and the backup restored, and false is returned.
         var backupToolFile = new BackupFile(fileName);
         backupToolFile.Backup();
         try
         {
            WriteTool(fileName);
         }
         catch (Exception e)
         {
            MessageBox.Show(MainWindow, "Error saving the file '" + Path.GetFileName(fileName) + "':\n\n" + e.Message, 
                            ToolKitApplication.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
            File.Delete(fileName);
            RestoreBackupFile(backupToolFile);
            return false;
         }
         return true;
      }
      
      private void WriteTool(string fileName)
      {
         Stream toolWriteStream = null;
         _userInteraction.Wait();
         try
         {
            // FileMode.Create truncates an existing file, and FileShare.None keeps others out
            // while it is open. It is opened before the page view and the designed settings
            // editors are flushed into the document.
            toolWriteStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            if (_pageView != null)
            {
               _pageView.SaveAll();
            }
            SettingsManagerService.SaveDesignedEditors();
            // SaveTo receives both the name and the open stream; the finally block closes the
            // stream and ends the wait state even when a step throws.
            _toolDocument.SaveTo(fileName, toolWriteStream);
         }
         finally
         {
            _userInteraction.StopWaiting();
            if (toolWriteStream != null)
            {
               toolWriteStream.Close();
            }
         }
      }

      private bool WarnReadOnlyFile(string filePath)
      {
         // Warns and returns true only for an existing file with the ReadOnly bit set; a missing
         // file returns false.
         if (File.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
         {
            MessageBox.Show(MainWindow, "Cannot save the file '" + Path.GetFileName(filePath) + "'. The file exists and is " +
                "marked Read-only. Save the file with a different file name or to another location.", ToolKitApplication.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return true;
         }
         return false;
      }

      private void RestoreBackupFile(BackupFile backupToolFile)
      {
         try
         {
            backupToolFile.Restore();
         }
         catch (IOException ioException)
         {
            MessageBox.Show(MainWindow, ioException.Message, ToolKitApplication.ProductName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
         }
      }

      public void GoToPage(Page page)
      {
         // With no page view, only the enumerator and the PageChanged listeners move; the final
         // requery updates previous/next page commands.
         if (_pageView != null)
         {
            _pageView.GoToPage(page);
            _pageView.Focus();
         }
         if (_pageCollectionEnumerator != null)
         {
            _pageCollectionEnumerator.Current = page;
         }
         if (_pageChanged != null)
         {
            _pageChanged(page);
         }
         CommandManager.InvalidateRequerySuggested();
      }

      public PageCollection PageCollection
      {
         get
         {
            // Null when no tool is open or no view is selected.
            if (_toolDocument == null || _toolDocument.CurrentOnlineView == null)
            {
               return null;
            }
            return _toolDocument.CurrentOnlineView.Pages;
         }
      }

      /// <summary>
      /// Page navigation and editing commands go unchanged to PagesViewModel, which was created in
      /// OnActivated with this object passed to it.
      /// </summary>
      public void GotoPreviousPage()
      {
         PagesViewModel.GotoPreviousPage();
      }

      public bool CanGotoPreviousPage()
      {
         return PagesViewModel.CanGotoPreviousPage();
      }

      public void GotoNextPage()
      {
         PagesViewModel.GotoNextPage();
      }

      public bool CanGotoNextPage()
      {
         return PagesViewModel.CanGotoNextPage();
      }

      public void InsertPageBefore()
      {
         PagesViewModel.InsertPageBefore();
      }

      public bool CanInsertPageBefore()
      {
         return PagesViewModel.CanInsertPageBefore();
      }

      public void InsertPageAfter()
      {
         PagesViewModel.InsertPageAfter();
      }

      public bool CanInsertPageAfter()
      {
         return PagesViewModel.CanInsertPageAfter();
      }

      public void DeletePage()
      {
         PagesViewModel.DeletePage();
      }

      public bool CanDeletePage()
      {
         return PagesViewModel.CanDeletePage();
      }

      /// <summary>
      /// History navigation goes to PageHistoryViewModel, which uses the page view's
      /// NavigationHistory.
      /// </summary>
      public void PageNavigateBackward()
      {
         PageHistoryViewModel.BackwardNavigationRequested();
      }

      public bool CanPageNavigateBackward()
      {
         return PageHistoryViewModel.CanNavigateBackwards;
      }

      public void PageNavigateForward()
      {
         PageHistoryViewModel.ForwardNavigationRequested();
      }

      public bool CanPageNavigateForward()
      {
         return PageHistoryViewModel.CanNavigateForwards;
      }

      /// <summary>
      /// Returns true when there is no network or a disconnect has been started, and false only
      /// when the user cancels the save-values prompt. Cleanup of state comes later through the
      /// Disconnected and Disposed handlers.
      /// </summary>
      private bool PromptAndDisconnect()
      {
         if (Network == null)
         {
            return true;
         }

         if (!_saveValuesViewModel.PromptToSaveValuesAndContinue())
         {
            return false;
         }
         
         Network.Disconnect();
         return true;
      }

      private void _network_ConnectFailed(string deviceId)
      {
         // Queued with Dispatcher.BeginInvoke, so the message box is shown on the UI thread later,
         // whatever thread reported the failure.
         Dispatcher.BeginInvoke(new Action(delegate
            {
               MessageBox.Show(
                     MainWindow,
                     string.Format("Failed to connect to {0}. View the Diagnostics Log for more information.", deviceId),
                  ToolKitApplication.ProductName,
                     MessageBoxButton.OK,
                     MessageBoxImage.Hand);
            }));
      }

      /// <summary>
      /// Clears the network, tells NetworkChanged subscribers it is gone (null), resets connection
      /// flags, and disposes the save-values model created with the connection.
      /// </summary>
      private void _network_Disposed(INetwork network)
      {
         Network = null;
         NotifyNetworkChanged();
         GoToDisconnectedState();
         _saveValuesViewModel.PropertyChanged -= SaveValuesViewModelPropertyChanged;
         _saveValuesViewModel.Dispose();
         _saveValuesViewModel = null;
      }

      private void _network_Disconnected(INetwork network)
      {
         // The three handlers attached in InitializeNetworkOnConnection are removed through
         // Network, so this must happen before Network is set to null.
         GoToDisconnectedState();
         Network.SessionCreated -= SessionCreated;
         Network.Disposed -= _network_Disposed;
         Network.Disconnected -= _network_Disconnected;
         Network = null;
         NetworkSelectionViewModel.NetworkSelectionEnabled = true;
      }

      private void GoToDisconnectedState()
      {
         IsConnected = false;
         CanConfigureConnection = true;
         CanConfigureCommunications = false;
         // In run mode, with more than one online view and one selected, the current page is
         // remembered and the view deselected. Example: view B showing page P gives
         // _lastVisiblePage = P, and a later view that contains P returns to it in
         // CurrentOnlineViewChanged.
         if (!Designing && _toolDocument != null && _toolDocument.OnlineViews.Count > 1 &&
             _toolDocument.CurrentOnlineView != null)
         {
            _lastVisiblePage = _pageView.CurrentPage;
            _toolDocument.CurrentOnlineView = null;
         }
      }

      /// <summary>
      /// Per-session subscriptions; SessionDisposed removes both, so disposed sessions keep no
      /// handlers here.
      /// </summary>
      private void SessionCreated(ISession session)
      {
         session.Connected += SessionConnected;
         session.Disposed += SessionDisposed;
      }

      private void SessionConnected(ISession session, bool isReconnecting)
      {
         IsConnected = true;
         // Further connections stay allowed only while the network reports it can connect more.
         CanConfigureConnection = Network.CanConnect;

         // In design mode with a view already chosen, connecting changes nothing else.
         if (IsDesignEnvironmentLoaded && _toolDocument.CurrentOnlineView != null)
         {
            return;
         }

         var selected = _toolDocument.CurrentOnlineView != null;
         // View choice: always prompt if the setting says so; on a single-device network or a
         // one-view tool, pick the view matching the session's SID specification; prompt when the
         // first device connects with no view; otherwise keep the current choice. Example:
         // multi-device network, three views, second device connecting with no view selected gives
         // selected false.
         if (ApplicationProperties.Singleton.AlwaysPromptForViews)
         {
            selected = _toolController.SelectView();
         }
         else if (Network.IsSingleDeviceNetwork || _toolDocument.OnlineViewCount == 1)
         {
            selected = _toolController.SelectView(session.SidDocument.Specification);
         }
         else if (Network.ConnectedDeviceCount == 1 && _toolDocument.CurrentOnlineView == null)
         {
            selected = _toolController.SelectView();
         }

         // When no view was chosen, the disconnect is queued so it runs after this handler
         // returns.
         if (!selected)
         {
            Dispatcher.BeginInvoke(new Action(delegate
               {
                  PromptAndDisconnect();
               }));
         }
      }

      private void SessionDisposed(ISession session)
      {
         session.Connected -= SessionConnected;
         session.Disposed -= SessionDisposed;
      }

      /// <summary>
      /// Subscribes to network events, marks the app connected, broadcasts the network and locks
      /// network selection until _network_Disconnected re-enables it.
      /// </summary>
      private void InitializeNetworkOnConnection()
      {
         Network.SessionCreated += SessionCreated;
         Network.Disposed += _network_Disposed;
         Network.Disconnected += _network_Disconnected;
         IsConnected = true;
         NotifyNetworkChanged();
         NetworkSelectionViewModel.NetworkSelectionEnabled = false;
      }

      private void MakeInitialConnection(INetwork network)
      {
         // A null network only clears Network, through the setter's notification.
         Network = network;
         if (Network == null)
         {
            return;
         }
         // Handlers are attached before Connect is called, so session events raised from within
         // Connect reach this class.
         InitializeNetworkOnConnection();
         ConfiguringCommunications = true;
         Network.Connect(true, s => _network_ConnectFailed(s));
         // Single-device networks, and networks that cannot take more connections, disable further
         // connection configuration.
         if (Network.IsSingleDeviceNetwork || !Network.CanConnect)
         {
            CanConfigureConnection = false;
         }
         _saveValuesViewModel = new SaveValuesViewModel(Network, BindingCache, MainWindow, UserInteraction, Synchronizer);
         _saveValuesViewModel.PropertyChanged += SaveValuesViewModelPropertyChanged;
      }

      private void SaveValuesViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Only CanSaveValues is forwarded, so bindings on this object's CanSaveValues follow the
         // view model.
         if (e.PropertyName.Equals("CanSaveValues"))
         {
            SignalPropertyChanged("CanSaveValues");
         }
      }

      public void SharedSerialHostActivationComplete()
      {
         // Runs on the dispatcher. It marks activation, enables creating settings from a device,
         // builds the network selection model once, refreshes serial ports and requeries commands.
         Dispatcher.BeginInvoke(new Action(delegate
         {
            _sharedSerialHostActivated = true;
            StartViewModel.AllowSettingsCreationFromDevice = true;
            if (NetworkSelectionViewModel == null)
            {
               NetworkSelectionViewModel = new NetworkSelectionViewModel(Networks, false);
            }
            Networks.RefreshSerialPorts(Synchronizer, ToolKitApplication.Singleton.SharedSerialClient);
            CommandManager.InvalidateRequerySuggested();
            // CanConfigureConnection is computed from the activation flag, so its change has to be
            // raised here explicitly.
            SignalPropertyChanged("CanConfigureConnection");
            // A non-null _userInteraction means OnActivated already ran; otherwise OnActivated
            // opens the file itself, because the flag is now set.
            if (!string.IsNullOrEmpty(_startupFileName) && _userInteraction != null)
            {
               OpenFileOnStartup();
            }
         }));
      }

      private void DestroyPageView()
      {
         // Removes the same two ReloadPage handlers CreatePageView and LoadDesignEnvironment
         // added; expects _pageView to be non-null.
         _toolDocument.SharingUpdated -= _pageView.ReloadPage;
         LicenseProvider.LicenseAuthorizationChanged -= _pageView.ReloadPage;
         _pageView.Dispose();
         _pageView = null;
      }

      public ILicenseProvider LicenseProvider
      {
         get { return (ILicenseProvider) GetService(typeof(ILicenseProvider)); }
      }

      private void SidFileDirectoriesChanged(List<string> directories)
      {
         // Ignored while no tool is open; otherwise SID documents are reassigned against the new
         // directories.
         if (_toolDocument == null)
         {
            return;
         }
         _sidDocumentAssigner.AssignSidDocuments(MainWindow, _userInteraction, _toolDocument);
      }

      public bool AlwaysConnectToLastSelectedNetwork
      {
         // Pass-through to the UseDefaultPort setting that ConfiguringConnection checks for
         // automatic connection.
         get { return ApplicationProperties.Singleton.UseDefaultPort; }
         set { ApplicationProperties.Singleton.UseDefaultPort = value; }
      }

      public void DeviceConnectionRequested(object network)
      {
         // Closes the connection UI and records network.ToString() as the default port, the key
         // ConfiguringConnection later looks up in Networks.
         ConfiguringConnection = false;
         ApplicationProperties.Singleton.UseDefaultPort = AlwaysConnectToLastSelectedNetwork;
         if (network != null)
         {
            ApplicationProperties.Singleton.DefaultComPort = network.ToString();
         }
         // Only one network at a time: a different network while connected is refused with a
         // warning, and the same network is asked to connect again.
         if (Network != null && network != Network)
         {
            MessageBox.Show(MainWindow, "Connection can be made with only one network at a time.",
               ToolKitApplication.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
         }
         CanConfigureCommunications = true;
         if (Network == null)
         {
            MakeInitialConnection((INetwork) network);
         }
         else
         {
            Network.Connect(true, s => _network_ConnectFailed(s));
         }
      }

      public bool CanConnect()
      {
         return true;
      }

      private void _networkUI_CommunicationStatusChanged(bool allSessionsConnectedAndBound)
      {
         // Ignored with no network or no sessions. Otherwise, communications configuration is on
         // while any session is not both connected and bound.
         if (Network == null || Network.Sessions.Length == 0)
         {
            return;
         }
         ConfiguringCommunications = !allSessionsConnectedAndBound;
      }

      private void _networkUI_SessionDisconnectRequested(ISession[] sessions)
      {
         if (Network != null)
         {
            // Disconnects only the listed sessions; the rest of the network stays connected.
            Network.Disconnect(sessions);
         }
      }

      public void SaveSettingsFromDevice()
      {
         RunSettingsSaveAction("Saving Settings", "Save Settings from Device to File", Properties.Resources.ReadFromDevice_48x48);
      }

      public bool CanSaveSettingsFromDevice()
      {
         return _sharedSerialHostActivated;
      }

      private void StartPanelOpenToolRequested(string filename)
      {
         // A null file name comes from the start panel's generic open action and shows the open
         // dialog.
         if (filename == null)
         {
            OpenTool();
         }
         else
         {
            OpenToolDocument(filename);
         }
      }

      private void StartPanelCreateToolRequested()
      {
         NewTool();
      }

      private void CurrentOnlineViewChanged(IView newView)
      {
         // Controller and communications panel are refreshed first, for both a real view and null.
         if (_toolController != null)
         {
            _toolController.Refresh(_toolDocument.CurrentOnlineView);
         }

         if (CurrentCommunicationsPanelViewModel != null)
         {
            CurrentCommunicationsPanelViewModel.Refresh(_toolDocument.CurrentOnlineView);
         }

         // A null view clears page history and falls back to the home page.
         if (newView == null)
         {
            PageHistoryViewModel.PageHistory = null;
            PageHistoryViewModel.Pages = null;
            ShowToolHomePage();
            SignalPropertyChanged("ViewSelected");
            return;
         }

         // With devices already connected, the controller matches them to the new view.
         if (_network != null && _network.ConnectedDeviceCount > 0)
         {
            _toolController.SelectDevice(_network.Sessions, _network);
         }
         if (_pageCollectionEnumerator != null && _pageCollectionEnumerator.Current != null)
         {
            _lastVisiblePage = _pageCollectionEnumerator.Current;
         }
         // A fresh enumerator is started on the new view's first page; the old enumerator's page
         // is kept as _lastVisiblePage before it is replaced.
         _pageCollectionEnumerator = newView.Pages.GetEnumerator();
         _pageCollectionEnumerator.MoveNext();
         if (Designing)
         {
            LoadDesignEnvironment(_pageCollectionEnumerator.Current);
            // History entries captured before View is replaced are added back afterwards, so
            // design-mode history carries across the view change.
            var entireHistory = _pageView.NavigationHistory.EntireHistory;
            _pageView.View = _toolDocument.CurrentOnlineView;
            foreach (var historyItem in entireHistory)
            {
               _pageView.NavigationHistory.Add(historyItem);
            }
            SetDesignerHandlesKeyboardInput(true);
         }
         else
         {
            // Run mode expects the page view built by CreatePageView to exist.
            _pageView.View = _toolDocument.CurrentOnlineView;
            PageHistoryViewModel.PageHistory = _pageView.NavigationHistory;
            PageHistoryViewModel.Pages = newView.Pages;
         }

         _toolDocument.InitializePageView(_pageView);
         // A home page at the start of the view is skipped, so the default page is the first page
         // after it.
         if (_pageCollectionEnumerator.Current is ToolHomePage)
         {
            _pageCollectionEnumerator.MoveNext();
         }

         SignalPropertyChanged("ViewSelected");
         // Example: switching from view A showing P to view B containing P stays on P; if B lacks
         // P, or P is a home page, B's first non-home page is shown.
         var page = ((_lastVisiblePage == null) || (_lastVisiblePage is ToolHomePage) || !newView.Pages.Contains(_lastVisiblePage))
                    ? _pageCollectionEnumerator.Current
                    : _lastVisiblePage;
         _pageCollectionEnumerator.Current = page;
         GoToPage(page);
      }

      private ISidDocument SelectSidSpecificationDocument(string msg)
      {
         var sidSpecSelectorViewModel = new SidSpecSelectorViewModel(new SidSpecSelectorView(), _serviceContainer, MainWindow);
         sidSpecSelectorViewModel.Message = msg;
         var showDialog = sidSpecSelectorViewModel.ShowDialog();
         // Cancelling the dialog returns null, which NewTool treats as "do nothing".
         if (showDialog.Canceled)
         {
            return null;
         }
         return sidSpecSelectorViewModel.SidDocument;
      }

      /// <summary>
      /// Design-tool members forward to _designEnvironment, passing the current page view where the
      /// designer needs it; they are usable only after first activation.
      /// </summary>
      public DesignToolsForm GetDesignToolsForm()
      {
         return _designEnvironment.GetDesignToolsForm();
      }

      public DesignToolsFormController GetDesignToolsFormController()
      {
         return _designEnvironment.GetDesignToolsFormController();
      }

      public DesignToolsForm CreateDesignToolsForm()
      {
         return _designEnvironment.CreateDesignToolsForm(this, _pageView);
      }

      public void ShowDesignToolsWindow()
      {
         _designEnvironment.ShowDesignToolsWindow(this, _pageView);
      }

      /// <summary>
      /// CanCutCopy, CanPaste and CanDelete are named in the command bindings set up in the
      /// constructor.
      /// </summary>
      public bool CanCutCopy()
      {
         return _designEnvironment.CanCutCopy(_pageView);
      }

      public bool CanPaste()
      {
         return _designEnvironment.CanPaste();
      }

      public bool CanDelete()
      {
         return _designEnvironment.CanDelete(_pageView);
      }

      public bool CanBringToFront()
      {
         return _designEnvironment.CanBringToFront(_pageView);
      }

      public bool CanSendToBack()
      {
         return _designEnvironment.CanSendToBack(_pageView);
      }

      public void Cut()
      {
         _designEnvironment.Cut();
      }

      public void Copy()
      {
         _designEnvironment.Copy();
      }

      public void Paste()
      {
         _designEnvironment.Paste();
      }

      public void Delete()
      {
         _designEnvironment.Delete();
      }

      public void BringToFront()
      {
         _designEnvironment.BringToFront();
      }

      public void SendToBack()
      {
         _designEnvironment.SendToBack();
      }

      public object GetService(Type serviceType)
      {
         if (serviceType == typeof(ITrendService))
         {
            // The trend window is built on the first request, shown on every request, and the
            // caller receives its view model rather than the window.
            if (_trendView == null)
            {
               _trendView = new TrendView {DataContext = new TrendViewModel(_dataLogProvider)};
               _trendView.Closed += TrendViewClosed;
            }
            _trendView.Show();
            return _trendView.DataContext;
         }

         if (serviceType == typeof(IWriteConstraintChangeService))
         {
            return StatusBarViewModel;
         }

         // Services this object answers directly; the remaining types go to the design environment
         // first, then the container.
         if (serviceType == typeof(IPagesService) || serviceType == typeof(IToolDocumentProvider) || serviceType == typeof(INetworkProvider))
         {
            return this;
         }
         if (serviceType == typeof(ISettingsPagesService))
         {
            return _toolDocument;
         }

         if (serviceType == typeof(DataLogProvider))
         {
            return _dataLogProvider;
         }

         if (serviceType == typeof (IUserInteraction))
         {
            return UserInteraction;
         }

         if (_designEnvironment != null)
         {
            // A designer service, when one exists, takes precedence over the container's.
            var designService = _designEnvironment.GetService(serviceType);
            if (designService != null)
            {
               return designService;
            }
         }

         return _serviceContainer.GetService(serviceType);
      }

      /// <summary>
      /// Disposes the view model and forgets the window, so the next ITrendService request builds a
      /// fresh one bound to the current DataLogProvider.
      /// </summary>
      private void TrendViewClosed(object sender, EventArgs e)
      {
         (_trendView.DataContext as TrendViewModel).Dispose();
         _trendView = null;
      }

      private MessageBoxResult EnsureToolSaved(string action)
      {
         // An unchanged tool passes without a prompt.
         if (!_toolDocument.HasChanged)
         {
            return MessageBoxResult.OK;
         }
         var prompt = "You must save your tool before you can " + action + ".\n\nWould you like to save it now?";
         var result = MessageBox.Show(MainWindow, prompt, ToolKitApplication.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Hand);
         // Any answer other than No leads to Save, whose OK or Cancel is returned; No returns
         // Cancel.
         if (result != MessageBoxResult.No)
         {
            return Save();
         }
         return MessageBoxResult.Cancel;
      }

      private void LocalizationProvider_CurrentCultureChanged(CultureInfo obj)
      {
         // With a tool open, the current page reloads under the new culture; this expects
         // _pageView to exist.
         if (_toolDocument == null)
         {
            return;
         }
         _pageView.ReloadPage();
      }

      private void SetDesignerHandlesKeyboardInput(bool handleKeyboardInput)
      {
         // Adding checks Contains first, so repeated calls never duplicate bindings. While
         // attached, Delete and Ctrl+X/C/V run this class's designer editing methods.
         if (handleKeyboardInput)
         {
            //Delete
            if (!MainWindow.InputBindings.Contains(_deleteInputBinding))
            {
               MainWindow.InputBindings.Add(_deleteInputBinding);
            }
            if (!MainWindow.CommandBindings.Contains(_deleteCommandBinding))
            {
               MainWindow.CommandBindings.Add(_deleteCommandBinding);
            }
            //Cut
            if (!MainWindow.InputBindings.Contains(_cutInputBinding))
            {
               MainWindow.InputBindings.Add(_cutInputBinding);
            }
            if (!MainWindow.CommandBindings.Contains(_cutCommandBinding))
            {
               MainWindow.CommandBindings.Add(_cutCommandBinding);
            }
            //Copy
            if (!MainWindow.InputBindings.Contains(_copyInputBinding))
            {
               MainWindow.InputBindings.Add(_copyInputBinding);
            }
            if (!MainWindow.CommandBindings.Contains(_copyCommandBinding))
            {
               MainWindow.CommandBindings.Add(_copyCommandBinding);
            }
            //Paste
            if (!MainWindow.InputBindings.Contains(_pasteInputBinding))
            {
               MainWindow.InputBindings.Add(_pasteInputBinding);
            }
            if (!MainWindow.CommandBindings.Contains(_pasteCommandBinding))
            {
               MainWindow.CommandBindings.Add(_pasteCommandBinding);
            }
         }
         else
         {
            //Delete
            MainWindow.InputBindings.Remove(_deleteInputBinding);
            MainWindow.CommandBindings.Remove(_deleteCommandBinding);
            //Cut
            MainWindow.InputBindings.Remove(_cutInputBinding);
            MainWindow.CommandBindings.Remove(_cutCommandBinding);
            //Copy
            MainWindow.InputBindings.Remove(_copyInputBinding);
            MainWindow.CommandBindings.Remove(_copyCommandBinding);
            //Paste
            MainWindow.InputBindings.Remove(_pasteInputBinding);
            MainWindow.CommandBindings.Remove(_pasteCommandBinding);
         }
      }
   }
}
