/*
 * Drives editing of one settings view and its settings file, either in design mode, where an
 * injected design environment handles component selection and the design tools window, or in run
 * mode, where only parameters are shown. The constructor builds the pages, current-page, undo/redo
 * and history view models around the settings view and registers services in the shared container.
 * Either LoadDesignEnvironment or InitializeInRunMode then completes setup and points the search
 * window at this editor. Search queries return nodes whose paths are rooted at the settings view.
 * Dispose removes the services and subscriptions and then disposes the child view models.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Settings
{
	public class DesignedSettingsEditorViewModel : BaseSettingsEditorViewModel,
	                                               IComponentSelectionService,
	                                               IToolGraphSearchProvider,
	                                               IDesignEnvironmentProvider
	{
		#region Members

		/// <summary>
		/// The edited view; it is also the root node of every search path built here, and
		/// ContainsSettingsView compares against it by reference.
		/// </summary>
		private readonly SettingsView _settingsView;
		private readonly IUserInteraction _userInteraction;
		/// <summary>
		/// Stays null until LoadDesignEnvironment runs. The component-selection methods and
		/// ShowDesignToolsWindow dereference it unchecked, so they need design mode to be loaded
		/// first.
		/// </summary>
		private IDesignEnvironment _designEnvironment;
		/// <summary>
		/// Created by LoadDesignEnvironment or InitializeInRunMode; activation only retargets
		/// search once it exists.
		/// </summary>
		private PageNavigationService _pageNavigationService;

		#endregion

		#region Constructors

		public DesignedSettingsEditorViewModel(IUserInteraction userInteraction,
		                                       ToolDocument toolDocument,
		                                       SettingsView settingsView,
		                                       IServiceContainer serviceContainer,
		                                       SettingsEditorTitleFactory titleFactory,
		                                       IGapApiService gapApiService,
		                                       Action onClose,
		                                       Action<string> onSaved,
		                                       Boolean initializedInDesignMode,
		                                       Func<PagesViewModel, IServiceProvider, PageHistoryViewModel> pageHistoryViewModelProvider,
		                                       ISettingsActionProvider settingsActionProvider)
			: base(userInteraction, titleFactory, gapApiService, onClose, onSaved, serviceContainer, settingsActionProvider)
		{
			ServiceContainer = serviceContainer;
			ToolDocument = toolDocument;
			_userInteraction = userInteraction;
			InitializedInDesignMode = initializedInDesignMode;
			_settingsView = settingsView;
			// Keeps the editor title current when the view's specification changes; Dispose
			// removes the handler.
			_settingsView.SpecificationChanged += SettingsViewSpecificationChanged;

			// PagesViewModel must come first because the page and undo/redo view models are built
			// on it.
			PagesViewModel = new PagesViewModel(_settingsView, this, UserInteraction, initializedInDesignMode);
			PageViewModel = new SettingsPageViewModel(PagesViewModel, ServiceContainer, _userInteraction);
			UndoRedoViewModel = new UndoRedoViewModel(PagesViewModel, _userInteraction);

			// Other components resolving through the container reach these two entries; Dispose
			// removes them again, and GetService below also answers them directly.
			ServiceContainer.AddService(typeof (PagesViewModel), PagesViewModel);
			ServiceContainer.AddService(typeof (IWriteConstraintChangeService), this);

			// This editor is passed as the IServiceProvider, so the history view model resolves
			// services through the GetService override.
			PageHistoryViewModel = pageHistoryViewModelProvider(PagesViewModel, this);
			PageHistoryViewModel.HideAllHistoryRequested += HideAllHistory;
			PageHistoryViewModel.ShowAllHistoryRequested += ShowAllHistory;

			LocalizationProvider.CurrentCultureChanged += LocalizationProviderCurrentCultureChanged;
		}

		#endregion

		#region Public Events/Delegates

		/// <summary>
		/// Raised at the end of LoadDesignEnvironment with true when an environment has been
		/// stored.
		/// </summary>
		public event Action<Boolean> DesignEnvironmentAvailablilityChanged;

		#endregion

		#region Overrides

		public override void Dispose()
		{
			base.Dispose();

			ServiceContainer.RemoveService(typeof (IWriteConstraintChangeService));
			ServiceContainer.RemoveService(typeof (PagesViewModel));

			if (_designEnvironment != null)
			{
				_designEnvironment.Dispose();
				_designEnvironment = null;
			}

			_settingsView.SpecificationChanged -= SettingsViewSpecificationChanged;
			_settingsView.SpecificationChanged -= SettingsViewSpecificationChanged;
			LocalizationProvider.CurrentCultureChanged -= LocalizationProviderCurrentCultureChanged;

			if (UndoRedoViewModel != null)
			{
				UndoRedoViewModel.Dispose();
				UndoRedoViewModel = null;
			}

			if (PagesViewModel != null)
			{
				// The current page is cleared before the pages view model is disposed.
				PagesViewModel.CurrentPage = null;
				PagesViewModel.Dispose();
				PagesViewModel = null;
			}

			if (PageViewModel != null)
			{
				// stop listening to shared update before we dispose of the page
				StopListeningToSharingUpdated();

				PageViewModel.Dispose();
				PageViewModel = null;
			}

			if (PageHistoryViewModel != null)
			{
				PageHistoryViewModel.ShowAllHistoryRequested -= ShowAllHistory;
				PageHistoryViewModel.HideAllHistoryRequested -= HideAllHistory;
				PageHistoryViewModel.Dispose();
				PageHistoryViewModel = null;
			}
		}

		#endregion

		#region Public Properties

		public SettingsPageViewModel PageViewModel { get; private set; }
		public PageHistoryViewModel PageHistoryViewModel { get; private set; }
		public PagesViewModel PagesViewModel { get; private set; }
		public IServiceContainer ServiceContainer { get; private set; }
		public ToolDocument ToolDocument { get; private set; }
		public Boolean InitializedInDesignMode { get; private set; }

		/// <summary>
		/// Determines if the designed settings editor is required because settings file strictly
		/// enforces specifications and the designed settings editor provides constraint checks.
		/// </summary>
		public Boolean IsDesignedEditorRequired
		{
			get
			{
				// With no settings file loaded this is false rather than throwing.
				return SettingsFile != null && SettingsFile.StrictSpecificationCompatibility;
			}
		}

		public UndoRedoViewModel UndoRedoViewModel { get; private set; }

		public Boolean AllHistoryShowing
		{
			get
			{
				// Returns false when the history view model is null, e.g. after Dispose.
				return PageHistoryViewModel != null && PageHistoryViewModel.AllHistoryShowing;
			}
			// The setter is reached only through ShowAllHistory and HideAllHistory, whose
			// subscriptions Dispose removes before nulling the history view model.
			private set
			{
				PageHistoryViewModel.AllHistoryShowing = value;
				SignalPropertyChanged("AllHistoryShowing");
			}
		}

		public PageContainerCollection PageCollection
		{
			get
			{
				return _settingsView.PageContainers;
			}
		}

		public IDesignEnvironment DesignEnvironment
		{
			get
			{
				return _designEnvironment;
			}
		}

		public Boolean SupportsDistribute
		{
			get
			{
				// Always false for this editor.
				return false;
			}
		}

		#endregion

		#region Public Methods

		public void GoToPage(Page page)
		{
			if (page == null)
			{
				// Use first page if no page is currently selected (causes first page being loaded (if existing)
				// on design time, since SettingsEditorView is just created at this time)
				page = _settingsView.PageContainers.FirstOrDefault() as Page;
			}
			// If the fallback found no container, or the first one is not a Page, the cast yields
			// null and the current page is cleared.
			PagesViewModel.CurrentPage = page;
			_userInteraction.RequestUIUpdate();
		}

		/// <summary>
		/// Stores the environment, subscribes page reloads to sharing updates, shows the design
		/// tools, reloads the current page, then creates navigation and retargets search.
		/// </summary>
		public void LoadDesignEnvironment(IDesignEnvironment designEnvironment)
		{
			_designEnvironment = designEnvironment;

			// Sharing updates are subscribed only on this path, so run mode never reloads on them.
			StartListeningToSharingUpdated();
			_designEnvironment.ShowDesignToolsWindow(
				(IToolDocumentProvider)ServiceContainer.GetService(typeof (IToolDocumentProvider)),
				ServiceContainer);
			GoToPage(PagesViewModel.CurrentPage);

			ShowDesignToolsWindow();

			// Passing this as the design environment provider distinguishes design mode; run mode
			// passes null.
			_pageNavigationService = new PageNavigationService(PagesViewModel, this);

			// Provide search info
			SearchWindowService.RetargetSearchView(this, SettingsFile, _pageNavigationService);

			DesignEnvironmentAvailablilityChanged?.Invoke(_designEnvironment != null);
		}

		public void InitializeInRunMode(SettingsFile settingsFile)
		{
			// Assigned first because OpenFile and the search retarget both read SettingsFile.
			SettingsFile = settingsFile;

			// The current page is set before OpenFile hands the parameters to the page view
			// models.
			GoToPage(PagesViewModel.CurrentPage);
			OpenFile();

			_pageNavigationService = new PageNavigationService(PagesViewModel, null);

			// Provide search info
			SearchWindowService.RetargetSearchView(this, SettingsFile, _pageNavigationService);
		}

		public Boolean ContainsSettingsView(SettingsView settingsView)
		{
			// Identity, not value equality: only this exact view instance matches.
			return ReferenceEquals(_settingsView, settingsView);
		}

		public void ShowDesignToolsWindow()
		{
			_designEnvironment.ShowDesignToolsWindow(
				(IToolDocumentProvider)ServiceContainer.GetService(typeof (IToolDocumentProvider)),
				ServiceContainer);
		}

		#endregion

		#region IComponentSelectionService

		/// <summary>
		/// The selection stack is handed to the design environment unchanged.
		/// </summary>
		public void SelectComponent(Stack<IToolGraphNode> selectionStack, Action selectionFinished)
		{
			_designEnvironment.SelectComponent(selectionStack, selectionFinished);
		}

		public void DeselectComponent(Stack<IToolGraphNode> selectionStack)
		{
			_designEnvironment.DeselectComponent(selectionStack);
		}

		public void ClearSelection()
		{
			_designEnvironment.ClearSelection();
		}

		#endregion

		#region IDesignerServiceProvider

		/// <summary>
		/// Three service types are answered here before falling back to the base lookup.
		/// </summary>
		public override Object GetService(Type serviceType)
		{
			if (serviceType == typeof (IWriteConstraintChangeService))
			{
				return this;
			}

			if (serviceType == typeof (PagesViewModel))
			{
				return PagesViewModel;
			}

			if (serviceType == typeof (IUserInteraction))
			{
				return UserInteraction;
			}

			return base.GetService(serviceType);
		}

		#endregion

		#region IToolGraphSearchProvider

		public void Search()
		{
			// The filter accepts every node; Search and Replace differ only in the final flag.
			SearchWindowService.DisplaySearchView(this, SettingsFile, _pageNavigationService, () => true, false);
		}

		public Boolean CanReplace()
		{
			// Replacing is offered only once a design environment has been loaded.
			return DesignEnvironment != null;
		}

		public void Replace()
		{
			SearchWindowService.DisplaySearchView(this, SettingsFile, _pageNavigationService, () => true, true);
		}

		#endregion

		#region Other Overrides

		/// <summary>
		/// Writes the header with an empty string, then every page of the view, then closes the
		/// formatter, so callers must not write to it afterwards.
		/// </summary>
		public override void Export(SettingsFile settingsFile, IExportFormatter formatter)
		{
			// Export header
			settingsFile.ExportHeader(formatter, String.Empty);

			// Export pages
			_settingsView.Export(settingsFile, formatter);

			// Close formatter
			formatter.Close();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Called when this editor becomes active: the design environment switches to this view and
		/// the shared interaction provider adopts this editor's interaction.
		/// </summary>
		public void DesignedSettingsEditorViewActivated()
		{
			if (_designEnvironment != null)
				_designEnvironment.ChangeDesigningView(UserInteraction, _settingsView);

			var userInteractionProvider = GetService(typeof (UserInteractionProvider)) as UserInteractionProvider;
			if (userInteractionProvider != null)
			{
				userInteractionProvider.UserInteraction = UserInteraction;
			}

			// Skipped before either initialization method has run.
			if(_pageNavigationService != null)
			{
				SearchWindowService.RetargetSearchView(this, SettingsFile, _pageNavigationService);
			}
		}

		public void SettingsEditorClosed()
		{
			// The shared provider is reset only if it still holds this editor's interaction, so a
			// different editor activated since then keeps its own.
			var userInteractionProvider = GetService(typeof (UserInteractionProvider)) as UserInteractionProvider;
			if (userInteractionProvider != null &&
			    ReferenceEquals(userInteractionProvider.UserInteraction, UserInteraction))
			{
				userInteractionProvider.SetUserInteractionToDefault();
			}

			SearchWindowService.SearchableWindowClosed(_pageNavigationService);
		}

		#endregion

		#region ToolGraph Search Provider Implementation

		public ToolGraphNodeSearchInfo[] GetViews()
		{
			// One entry with an empty path, since the settings view is the root.
			return new[]
			{
				new ToolGraphNodeSearchInfo(_settingsView, new Stack<IToolGraphNode>())
			};
		}

		public ToolGraphNodeSearchInfo[] GetCurrentViewVisiblePages()
		{
			var pages = new List<ToolGraphNodeSearchInfo>();
			// Each visible page container becomes an entry whose path holds only the settings
			// view.
			var pageContainers = PagesViewModel.GetPageContainerEnumerator();
			while(pageContainers.MoveNext())
			{
				var path = new Stack<IToolGraphNode>();
				path.Push(_settingsView);
				pages.Add(new ToolGraphNodeSearchInfo(pageContainers.Current, path));
			}
			return pages.ToArray();
		}

		public ToolGraphNodeSearchInfo GetCurrentPage()
		{
			var path = new Stack<IToolGraphNode>();
			path.Push(_settingsView);
			// CurrentPage may be null here when no page is selected.
			return new ToolGraphNodeSearchInfo(PagesViewModel.CurrentPage, path);
		}

		public ToolGraphNodeSearchInfo GetCurrentView()
		{
			return new ToolGraphNodeSearchInfo(_settingsView, new Stack<IToolGraphNode>());
		}

		public ToolGraphNodeSearchInfo[] GetCurrentSelection()
		{
			// Run mode has no selection, so an empty array is returned instead of null.
			if (_designEnvironment == null) return new ToolGraphNodeSearchInfo[0];
			return _designEnvironment.GetCurrentSelection();
		}

		#endregion

		#region Private Properties

		private ISearchWindowService SearchWindowService
		{
			// Resolved from the container on every access rather than cached.
			get { return (ISearchWindowService) ServiceContainer.GetService(typeof (ISearchWindowService)); }
		}

		#endregion

		#region Private Methods

		private void OpenFile()
		{
			// Both page view models receive the settings file before the notes text is copied and
			// the UI is refreshed.
			PageViewModel.NotifyParametersAvailable(SettingsFile);
			NotesText = SettingsFile.Notes;
			PagesViewModel.ParameterDocumentAvailable(SettingsFile);

			// modifiers may have been enabled given parameter values so request parameter grid ui update
			_userInteraction.RequestUIUpdate();
		}

		/// <summary>
		/// The new culture is not used; the current page is simply reloaded so its texts follow it.
		/// </summary>
		private void LocalizationProviderCurrentCultureChanged(CultureInfo obj)
		{
			PageViewModel.ReloadPage();
		}

		private void SettingsViewSpecificationChanged(SettingsView sender)
		{
			// The sender is ignored; only the title binding is told to refresh.
			SignalPropertyChanged("EditorTitle");
		}

		#endregion

		#region PageViewModelSharingUpdate

		private void StartListeningToSharingUpdated()
		{
			// Subscribes the page view model's ReloadPage method directly; the matching removal
			// works because delegates with the same target and method compare equal.
			ToolDocument.SharingUpdated += PageViewModel.ReloadPage;
		}

		private void StopListeningToSharingUpdated()
		{
			ToolDocument.SharingUpdated -= PageViewModel.ReloadPage;
		}

		#endregion

		#region AllHistory change events

		private void ShowAllHistory()
		{
			// Goes through the property setter so the history view model is updated and a change
			// notification is raised.
			AllHistoryShowing = true;
		}
		private void HideAllHistory()
		{
			AllHistoryShowing = false;
		}
		#endregion
	}
}
