/*
 * Manages one shared search-and-replace window for the tool graph, plus one search window for each
 * generic settings tree root. The shared window is created once and reused. Its view model is
 * built on first display with an entire-tool context and an active-view context, whose replace
 * engine and flags depend on quick-tool mode and design mode. Later displays and retargets only
 * pass in a new active-view context. When the shared window closes, its view model is disposed and
 * both fields are cleared, so the next display rebuilds them. Generic windows are keyed by root
 * node, and their closed handler disposes each one and removes its entry.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.Dialogs;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Settings;
using SearchViewModel = Obtanix.ToolKitWpf.ViewModels.SearchViewModel;

namespace Obtanix.ToolKit.Tool
{
  public class SearchWindowService : ISearchWindowService
  {
    private readonly IDesignEnvironmentProvider _designEnvironmentProvider;
    /// <summary>
    /// Called when the searchable window that just closed was the view model's current navigation
    /// target.
    /// </summary>
    private readonly Action _retargetToDefaultProvider;
    private readonly ITelemetry _telemetry;
    /// <summary>
    /// Invoked each time a shared view model is built, to supply the entire-tool context's
    /// navigation service.
    /// </summary>
    private readonly Func<ISearchNavigationService> _entireToolSearchNavigationServiceProvider;

    private SearchView _searchView;
    private SearchViewModel _searchViewModel;
    /// <summary>
    /// Remembered so RetargetSearchView can skip a provider that is already in use, compared by
    /// reference.
    /// </summary>
    private IToolGraphSearchProvider _currentSearchProvider;
    private IApplicationStateService _applicationStateService;
    private IServiceProvider _serviceProvider;
    /// <summary>
    /// Holds one open window per tree root. Entries are added only after a window is shown and
    /// removed in GenericSearchViewClosed.
    /// </summary>
    private Dictionary<TreeNode, SearchView> _openGenericSearchViews = new Dictionary<TreeNode, SearchView>();

    public SearchWindowService(IDesignEnvironmentProvider designEnvironmentProvider, IApplicationStateService applicationStateService,
      Action retargetToDefaultProvider, Func<ISearchNavigationService> entireToolSearchNavigationServiceProvider, ITelemetry telemetry,
      IServiceProvider serviceProvider)
    {
      _designEnvironmentProvider = designEnvironmentProvider;
      _retargetToDefaultProvider = retargetToDefaultProvider;
      _entireToolSearchNavigationServiceProvider = entireToolSearchNavigationServiceProvider;
      _telemetry = telemetry;
      _applicationStateService = applicationStateService;
      _serviceProvider = serviceProvider;
    }

    public void DisplaySearchView(IToolGraphSearchProvider searchProvider, ISearchableParameterDocument searchableParameterDocument,
      ISearchNavigationService searchNavigationService, Func<bool> isConnected, bool replacing)
    {
      if (_searchView == null)
      {
        _searchView = new SearchView();
        // SearchViewClosed resets the window and view model fields, so a closed window is never
        // reused.
        _searchView.Closed += new EventHandler(SearchViewClosed);
        WindowPositioner.Singleton.SetWindowPosition(_searchView, WpfApplicationProperties.SearchWindowPosition, System.Windows.WindowStartupLocation.Manual);
      }
      // Set before the engine is built, so a later RetargetSearchView compares against this
      // provider.
      _currentSearchProvider = searchProvider;
      var searchAndReplaceEngine = CreateSearchAndReplaceEngine(searchProvider, searchableParameterDocument);
      var searchMode = replacing ? SearchMode.Replace : SearchMode.FindNext;
      // The view model is null on first display and after every close. Otherwise only the
      // active-view context is replaced, and the entire-tool context from creation stays.
      if (_searchViewModel == null)
      {
        var userInteraction = new WpfUserInteraction(_searchView, "ToolKit", _telemetry);
        // Quick-tool mode is read only when the view model is built, and it picks which pair of
        // contexts is created.
        if (this.IsQuickToolMode)
        {
          _searchViewModel = this.CreateQuickToolSearchViewModel(searchAndReplaceEngine, searchNavigationService, userInteraction, searchMode, isConnected);
        }
        else
        {
          _searchViewModel = this.CreateCustomToolSearchViewModel(searchAndReplaceEngine, searchNavigationService, userInteraction, searchMode, isConnected);
        }
        _searchView.DataContext = _searchViewModel;
      }
      else
      {
        this.UpdateActiveViewSearchContext(searchAndReplaceEngine, searchNavigationService, searchMode);
      }
      _searchView.Show();
      // Activate brings the window to the front when it was already showing.
      _searchView.Activate();
    }
    public void DisplaySearchView(TreeNode genericSettingsTreeRootNode, ISearchNavigationService navigationService, ISearchableParameterDocument searchableParameterDocument)
    {
      SearchView searchView;
      // An open window for the same root is only activated. The navigation service and document
      // passed in this call are then not used.
      if (_openGenericSearchViews.ContainsKey(genericSettingsTreeRootNode))
      {
        searchView = _openGenericSearchViews[genericSettingsTreeRootNode];
        searchView.Activate();
      }
      else
      {
        searchView = new SearchView();
        searchView.Closed += new EventHandler(GenericSearchViewClosed);
        // The second argument is null here, as in the custom-tool context outside design mode.
        var searchContext = new SearchContext(new GenericSettingsSearchEngine(genericSettingsTreeRootNode, searchableParameterDocument), null, navigationService, SearchMode.FindNext, false, true, false, true, true, false);

        var userInteraction = new WpfUserInteraction(searchView, "ToolKit", _telemetry);
        // The connection check always returns true for these windows.
        var searchViewModel = new SearchViewModel(searchContext, searchContext, userInteraction, _telemetry,
          WpfApplicationProperties.Singleton, () => true);
        searchView.DataContext = searchViewModel;
        WindowPositioner.Singleton.SetWindowPosition(searchView, WpfApplicationProperties.SearchWindowPosition, System.Windows.WindowStartupLocation.Manual);
        searchView.Show();
        _openGenericSearchViews.Add(genericSettingsTreeRootNode, searchView);
      }
    }
    /// <summary>
    /// A generic settings editor's search: its own window on the tree, and a hit is shown by
    /// selecting its node in the tree.
    /// </summary>
    public void DisplaySearchView(GenericSettingsTree settingsTree, ISearchableParameterDocument searchableParameterDocument)
    {
      // A fresh navigation service is made per call, but it is used only when a new window is
      // created.
      DisplaySearchView(settingsTree.RootNode, new TreeNodeNavigationService(), searchableParameterDocument);
    }

    /// <summary>
    /// Shows a hit of a generic settings tree: its node is expanded into view and selected.
    /// </summary>
    private sealed class TreeNodeNavigationService : ISearchNavigationService
    {
      private TreeNode _selectedNode;

      public void NavigateTo(ISearchResultItem searchResultItem)
      {
        // The previous hit is cleared first, so at most one node stays selected. A result whose
        // navigation object is not a TreeNode leaves nothing selected.
        ClearNavigationSelection();
        _selectedNode = searchResultItem?.NavigationObject as TreeNode;
        if (_selectedNode == null)
        {
          return;
        }
        // Walks up to the root and expands every ancestor; the node itself is not expanded.
        for (var parent = _selectedNode.Parent; parent != null; parent = parent.Parent)
        {
          parent.IsExpanded = true;
        }
        _selectedNode.IsSelected = true;
      }

      public void ClearNavigationSelection()
      {
        if (_selectedNode != null)
        {
          _selectedNode.IsSelected = false;
          _selectedNode = null;
        }
      }
    }

    public void RetargetSearchView(IToolGraphSearchProvider searchProvider, ISearchableParameterDocument searchableParameterDocument, ISearchNavigationService searchNavigationService)
    {
      // Nothing is done when the shared window is not open, or when the provider is the same
      // reference.
      if ((_searchView == null) || (searchProvider == _currentSearchProvider))
      {
        return;
      }

      _currentSearchProvider = searchProvider;
      var searchAndReplaceEngine = CreateSearchAndReplaceEngine(searchProvider, searchableParameterDocument);
      // Keeps the mode the view model currently shows, rather than resetting it.
      UpdateActiveViewSearchContext(searchAndReplaceEngine, searchNavigationService, _searchViewModel.Mode);
    }
    public void SearchableWindowClosed(ISearchNavigationService searchNavigationService)
    {
      if (_searchViewModel == null)
      {
        return;
      }

      // The view model is told first. Then, if the closed window's service is still its current
      // one, the callback retargets the search to the default provider.
      _searchViewModel.SearchableWindowClosed(searchNavigationService);
      if (_searchViewModel.IsCurrentNavigationService(searchNavigationService))
      {
        _retargetToDefaultProvider();
      }
    }

    public void CloseSearchView(TreeNode genericSettingsTreeRootNode)
    {
      // An unknown root is ignored. Closing raises Closed, whose handler removes the entry.
      if (_openGenericSearchViews.ContainsKey(genericSettingsTreeRootNode))
      {
        _openGenericSearchViews[genericSettingsTreeRootNode].Close();
      }
    }

    public void CloseSearchView()
    {
      if (_searchView != null)
      {
        // If Closed fires here, SearchViewClosed has already disposed and cleared the view model,
        // and the check below then finds null.
        _searchView.Close();
        _searchView = null;
      }

      if (_searchViewModel != null)
      {
        _searchViewModel.Dispose();
        _searchViewModel = null;
      }
    }

    private ToolGraphSearchAndReplaceEngine CreateSearchAndReplaceEngine(IToolGraphSearchProvider searchProvider, ISearchableParameterDocument searchableParameterDocument)
    {
      // The factory is looked up once per engine, and the lambda below reuses it for every
      // property name.
      TypeDescriptorFactory typeDescriptorFactory = TypeDescriptorFactoryProvider.GetFactoryFor(null, _serviceProvider);
      // IsInDesignMode is read once here, so the engine keeps the mode that held when it was
      // built. For a control descriptor the lambda gives the displayable property name; any other
      // descriptor keeps the raw name.
      return new ToolGraphSearchAndReplaceEngine(searchProvider, searchableParameterDocument, IsInDesignMode, (controlDescriptor, propertyName) =>
      {
        if (typeDescriptorFactory.GetTypeDescriptor(controlDescriptor) is ControlDescriptorTypeDescriptor cdDescriptor)
        {
          return cdDescriptor.GetDisplayablePropertyName(propertyName);
        }

        return propertyName;
      });
    }

    private SearchContext CreateQuickToolActiveViewSearchContext(ToolGraphSearchAndReplaceEngine searchAndReplaceEngine,
      ISearchNavigationService searchNavigationService, SearchMode searchMode)
    {
      // The quick-tool context always carries the replace engine, whether or not a design
      // environment exists.
      return new SearchContext(searchAndReplaceEngine, searchAndReplaceEngine, searchNavigationService, searchMode, false, true, true, true, false, true);
    }

    private SearchContext CreateCustomToolActiveViewSearchContext(ToolGraphSearchAndReplaceEngine searchAndReplaceEngine,
      ISearchNavigationService searchNavigationService, SearchMode searchMode)
    {
      // In a custom tool the replace engine and most flags follow design mode. The third flag is
      // their inverse.
      return new SearchContext(searchAndReplaceEngine, IsInDesignMode ? searchAndReplaceEngine : null, searchNavigationService, searchMode, IsInDesignMode, IsInDesignMode, !IsInDesignMode, IsInDesignMode, false, false);
    }

    private SearchViewModel CreateQuickToolSearchViewModel(ToolGraphSearchAndReplaceEngine searchAndReplaceEngine,
      ISearchNavigationService searchNavigationService, IUserInteraction userInteraction, SearchMode searchMode,
      Func<bool> isConnected)
    {
      // The entire-tool context gets its navigation service from the provider, while the
      // active-view context uses the caller's service.
      var entireToolSearchContext = new SearchContext(searchAndReplaceEngine, searchAndReplaceEngine, _entireToolSearchNavigationServiceProvider(), searchMode,
        false, true, true, true, false, true);
      var activeViewSearchContext = CreateQuickToolActiveViewSearchContext(searchAndReplaceEngine, searchNavigationService, searchMode);
      return new SearchViewModel(entireToolSearchContext, activeViewSearchContext, userInteraction, _telemetry, WpfApplicationProperties.Singleton, _designEnvironmentProvider, _applicationStateService, isConnected);
    }

    private SearchViewModel CreateCustomToolSearchViewModel(ToolGraphSearchAndReplaceEngine searchAndReplaceEngine,
      ISearchNavigationService searchNavigationService, IUserInteraction userInteraction, SearchMode searchMode,
      Func<bool> isConnected)
    {
      var entireToolSearchContext = new SearchContext(searchAndReplaceEngine, IsInDesignMode ? searchAndReplaceEngine : null, _entireToolSearchNavigationServiceProvider(), searchMode,
        IsInDesignMode, IsInDesignMode, !IsInDesignMode, IsInDesignMode, false, false);
      var activeViewSearchContext = CreateCustomToolActiveViewSearchContext(searchAndReplaceEngine, searchNavigationService, searchMode);
      return new SearchViewModel(entireToolSearchContext, activeViewSearchContext, userInteraction, _telemetry, WpfApplicationProperties.Singleton, _designEnvironmentProvider, _applicationStateService, isConnected);
    }

    private void UpdateActiveViewSearchContext(ToolGraphSearchAndReplaceEngine searchAndReplaceEngine,
      ISearchNavigationService searchNavigationService, SearchMode searchMode)
    {
      if (this.IsQuickToolMode)
      {
        _searchViewModel.UpdateActiveViewSearchContext(this.CreateQuickToolActiveViewSearchContext(searchAndReplaceEngine, searchNavigationService, searchMode));
      }
      else
      {
        _searchViewModel.UpdateActiveViewSearchContext(this.CreateCustomToolActiveViewSearchContext(searchAndReplaceEngine, searchNavigationService, searchMode));
      }
    }

    private bool IsQuickToolMode
    {
      get
      {
        return _applicationStateService.IsQuickToolOpen;
      }
    }
    private bool IsInDesignMode
    {
      // Design mode means a design environment is present.
      get { return _designEnvironmentProvider.DesignEnvironment != null; }
    }
    private bool CanReplace
    {
      get { return this.IsInDesignMode || _applicationStateService.IsQuickToolOpen; }
    }

    private void GenericSearchViewClosed(object sender, EventArgs e)
    {
      // The view model is disposed before the entry is removed, so the window's search resources
      // are released on every close.
      SearchView searchView = (SearchView)sender;
      ((SearchViewModel)searchView.DataContext).Dispose();
      TreeNode key = null;
      // The entry is found by matching the window reference, because the dictionary is keyed by
      // root node.
      foreach (var keyValuePair in _openGenericSearchViews)
      {
        if (keyValuePair.Value == searchView)
        {
          key = keyValuePair.Key;
          break;
        }
      }
      if (key != null)
      {
        _openGenericSearchViews.Remove(key);
      }
    }

    private void SearchViewClosed(object sender, EventArgs e)
    {
      if (_searchViewModel != null)
      {
        _searchViewModel.Dispose();
        _searchViewModel = null;
      }
      // Cleared so the next DisplaySearchView builds a new window instead of showing a closed one.
      _searchView = null;
    }
  }
}
