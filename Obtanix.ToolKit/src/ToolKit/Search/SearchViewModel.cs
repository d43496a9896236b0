/*
 * The option properties read and write straight through to ISearchApplicationProperties, so every
 * change persists at once and no copy is kept here. Search builds a Regex from the text and
 * options, picks a context, and fills SearchResults, stamping each result with the context that
 * found it. Replace, navigation and the window-closed handling all go back to that stamped
 * context. They also use the stored pattern, not whatever the text box holds now. Every removal
 * goes through RemoveResult, which clears the selection and disposes the result. Results are
 * cleared on a new search, when the designing state changes and in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// The search (and replace) window: the text searched for and its options, the scope and the
    /// properties looked in, the results, going to a result, and replacing the text of results.
    /// A search of the entire tool goes through the entire-tool context, any other scope through
    /// the context of the active view, which follows the window that is active. The options are
    /// kept in the application's properties.
    /// </summary>
    public class SearchViewModel : INotifyPropertyChanged, ISearchStateService, IDisposable
    {
        /// <summary>
        /// How many search and replace terms are remembered.
        /// </summary>
        private const int MaximumTermCount = 20;

        /// <summary>
        /// May be null; Search then sends EntireTool to the active view's context, and ClearResults
        /// skips it.
        /// </summary>
        private readonly SearchContext _entireToolSearchContext;
        private readonly IUserInteraction _userInteraction;
        private readonly ITelemetry _telemetry;
        private readonly ISearchApplicationProperties _applicationProperties;
        private readonly IApplicationStateService _applicationStateService;
        private readonly Func<bool> _isConnected;
        /// <summary>
        /// Must not be null: the constructor and most members dereference it without a check. Only
        /// UpdateActiveViewSearchContext replaces it.
        /// </summary>
        private SearchContext _activeViewSearchContext;
        private SearchMode _mode;
        private SearchScope[] _searchScopes;
        private SearchScope _selectedSearchScope;
        private string _searchText;
        private string _replacementText;
        /// <summary>
        /// The pattern of the last search that got past pattern building. Replace uses it, not the
        /// current SearchText, so editing the box after a search does not change what gets
        /// replaced. It is null until then, and replacing does nothing while it is null.
        /// </summary>
        private Regex _lastRegex;
        private ISearchResultItem _selectedSearchResult;

        /// <summary>
        /// activeViewSearchContext must be non-null because its SearchMode and AllowedSearchScopes
        /// are read here; designEnvironmentProvider and applicationStateService may be null.
        /// </summary>
        public SearchViewModel(SearchContext entireToolSearchContext, SearchContext activeViewSearchContext, IUserInteraction userInteraction,
            ITelemetry telemetry, ISearchApplicationProperties applicationProperties, IDesignEnvironmentProvider designEnvironmentProvider,
            IApplicationStateService applicationStateService, Func<bool> isConnected)
        {
            _entireToolSearchContext = entireToolSearchContext;
            _activeViewSearchContext = activeViewSearchContext;
            _userInteraction = userInteraction;
            _telemetry = telemetry;
            _applicationProperties = applicationProperties;
            _applicationStateService = applicationStateService;
            _isConnected = isConnected;
            // Whether the results may be hidden depends on the mode the window was opened in.
            OpenedInDesignMode = designEnvironmentProvider?.DesignEnvironment != null;
            _mode = activeViewSearchContext.SearchMode;
            SearchResults = new ObservableCollection<ISearchResultItem>();
            // Must run after _activeViewSearchContext is assigned. With no scope chosen yet, it
            // selects the context's first scope, or null if it offers none.
            UpdateSearchScopes();
            if (_applicationStateService != null)
            {
                // Removed again in Dispose; until then the state service holds a reference to this
                // view model.
                _applicationStateService.PropertyChanged += ApplicationStatePropertyChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region ISearchStateService

        /// <summary>
        /// Fixed at construction, so switching between design and run later does not change which
        /// set of look-in settings is used.
        /// </summary>
        public bool OpenedInDesignMode { get; }

        /// <summary>
        /// Calls the delegate on every read; nothing is cached.
        /// </summary>
        public bool IsConnected => _isConnected();

        #endregion

        #region Search text and options

        /// <summary>
        /// Find (FindNext) or find and replace (Replace).
        /// </summary>
        public SearchMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                SignalPropertyChanged(nameof(Mode));
                // IsReplacing depends on Mode, so bound views are told it changed too.
                SignalPropertyChanged(nameof(IsReplacing));
            }
        }

        /// <summary>
        /// True while the replace text and actions are shown: in replace mode, where the context
        /// allows replacing.
        /// </summary>
        public bool IsReplacing => Mode == SearchMode.Replace && ActiveSearchContext.AllowReplace;

        /// <summary>
        /// Search reads this whenever the command parameter is not a string.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                SignalPropertyChanged(nameof(SearchText));
            }
        }

        public string ReplacementText
        {
            get { return _replacementText; }
            set
            {
                _replacementText = value;
                SignalPropertyChanged(nameof(ReplacementText));
            }
        }

        /// <summary>
        /// The text the results were found with.
        /// </summary>
        public string LastSearchText { get; private set; }

        /// <summary>
        /// Returns the application's own collection, so RememberTerm edits the remembered list in
        /// place.
        /// </summary>
        public ObservableCollection<string> SearchTerms => _applicationProperties.SearchTerms;

        public ObservableCollection<string> ReplaceTerms => _applicationProperties.ReplaceTerms;

        public bool MatchCase
        {
            get { return _applicationProperties.SearchMatchCase; }
            // Only stores the option; the current results keep the old options until Search runs
            // again.
            set { _applicationProperties.SearchMatchCase = value; SignalPropertyChanged(nameof(MatchCase)); }
        }

        public bool MatchWholeWord
        {
            get { return _applicationProperties.SearchMatchWholeWord; }
            set { _applicationProperties.SearchMatchWholeWord = value; SignalPropertyChanged(nameof(MatchWholeWord)); }
        }

        /// <summary>
        /// * and ? stand for any characters and any one character.
        /// </summary>
        public bool UseWildcards
        {
            get { return _applicationProperties.SearchUseWildcards; }
            set
            {
                // Wildcards and regular expressions exclude each other, so turning one on turns
                // the other off. Turning one off leaves the other alone. Both may therefore be
                // false, which gives a plain literal search.
                _applicationProperties.SearchUseWildcards = value;
                if (value)
                {
                    _applicationProperties.SearchUseRegularExpressions = false;
                }

                SignalPropertyChanged(nameof(UseWildcards));
                // Both are raised because both may have changed.
                SignalPropertyChanged(nameof(UseRegularExpressions));
            }
        }

        public bool UseRegularExpressions
        {
            get { return _applicationProperties.SearchUseRegularExpressions; }
            set
            {
                _applicationProperties.SearchUseRegularExpressions = value;
                if (value)
                {
                    _applicationProperties.SearchUseWildcards = false;
                }

                SignalPropertyChanged(nameof(UseRegularExpressions));
                SignalPropertyChanged(nameof(UseWildcards));
            }
        }

        public bool IsAdvancedSearchOptionsExpanded
        {
            get { return _applicationProperties.IsAdvancedSearchOptionsExpanded; }
            set { _applicationProperties.IsAdvancedSearchOptionsExpanded = value; SignalPropertyChanged(nameof(IsAdvancedSearchOptionsExpanded)); }
        }

        #endregion

        #region Properties looked in

        /// <summary>
        /// Every property is looked in; otherwise only those chosen below.
        /// </summary>
        public bool LookInAllProperties
        {
            // Design and run mode keep separate settings, chosen by OpenedInDesignMode.
            get { return OpenedInDesignMode ? _applicationProperties.SearchDesignModeAllProperties : _applicationProperties.SearchRunModeAllProperties; }
            set
            {
                if (OpenedInDesignMode)
                {
                    _applicationProperties.SearchDesignModeAllProperties = value;
                }
                else
                {
                    _applicationProperties.SearchRunModeAllProperties = value;
                }

                SignalPropertyChanged(nameof(LookInAllProperties));
            }
        }

        public bool LookInIdentifier
        {
            get { return OpenedInDesignMode ? _applicationProperties.SearchDesignModeIdentifier : _applicationProperties.SearchRunModeIdentifier; }
            set
            {
                if (OpenedInDesignMode)
                {
                    _applicationProperties.SearchDesignModeIdentifier = value;
                }
                else
                {
                    _applicationProperties.SearchRunModeIdentifier = value;
                }

                SignalPropertyChanged(nameof(LookInIdentifier));
            }
        }

        public bool LookInUnits
        {
            get { return OpenedInDesignMode ? _applicationProperties.SearchDesignModeUnits : _applicationProperties.SearchRunModeUnits; }
            set
            {
                if (OpenedInDesignMode)
                {
                    _applicationProperties.SearchDesignModeUnits = value;
                }
                else
                {
                    _applicationProperties.SearchRunModeUnits = value;
                }

                SignalPropertyChanged(nameof(LookInUnits));
            }
        }

        /// <summary>
        /// Read from the current context on each get; UpdateActiveViewSearchContext raises the
        /// change when the context switches.
        /// </summary>
        public bool AllowHelpPropertyFiltering => ActiveSearchContext.AllowHelpPropertyFiltering;

        public bool LookInHelp
        {
            get { return _applicationProperties.SearchHelp; }
            set { _applicationProperties.SearchHelp = value; SignalPropertyChanged(nameof(LookInHelp)); }
        }

        public bool AllowParameterNamePropertyFiltering => ActiveSearchContext.AllowParameterNamePropertyFiltering;

        public bool LookInParameterName
        {
            // Uses the quick-tool setting while a quick tool is open and a state service exists;
            // otherwise the regular one. IsQuickTool is read again on each get and set.
            get { return IsQuickTool ? _applicationProperties.SearchQuickToolParameterName : _applicationProperties.SearchParameterName; }
            set
            {
                if (IsQuickTool)
                {
                    _applicationProperties.SearchQuickToolParameterName = value;
                }
                else
                {
                    _applicationProperties.SearchParameterName = value;
                }

                SignalPropertyChanged(nameof(LookInParameterName));
            }
        }

        public bool AllowDescriptionPropertyFiltering => ActiveSearchContext.AllowDescriptionPropertyFiltering;

        public bool LookInDescription
        {
            get { return IsQuickTool ? _applicationProperties.SearchQuickToolDescription : _applicationProperties.SearchDescription; }
            set
            {
                if (IsQuickTool)
                {
                    _applicationProperties.SearchQuickToolDescription = value;
                }
                else
                {
                    _applicationProperties.SearchDescription = value;
                }

                SignalPropertyChanged(nameof(LookInDescription));
            }
        }

        public bool AllowParameterValuePropertyFiltering => ActiveSearchContext.AllowParameterValuePropertyFiltering;

        public bool LookInParameterValue
        {
            get { return _applicationProperties.SearchParameterValue; }
            set { _applicationProperties.SearchParameterValue = value; SignalPropertyChanged(nameof(LookInParameterValue)); }
        }

        /// <summary>
        /// Property names are shown with the results where the context says so.
        /// </summary>
        public bool DisplayPropertyNames => ActiveSearchContext.DisplayPropertyNames;

        #endregion

        #region Scope

        /// <summary>
        /// The scopes the active view's context offers; a context that offers none is searched as
        /// a whole.
        /// </summary>
        public SearchScope[] SearchScopes => _searchScopes;

        /// <summary>
        /// False when the context offers no scopes. SelectedSearchScope is then null, and Search
        /// falls back to EntireTool.
        /// </summary>
        public bool AllowScopeSelection => _searchScopes.Length > 0;

        public SearchScope SelectedSearchScope
        {
            get { return _selectedSearchScope; }
            set
            {
                // Any value is accepted, including one not in SearchScopes.
                _selectedSearchScope = value;
                SignalPropertyChanged(nameof(SelectedSearchScope));
            }
        }

        #endregion

        #region Results

        public ObservableCollection<ISearchResultItem> SearchResults { get; }

        /// <summary>
        /// Choosing a result goes to it.
        /// </summary>
        public ISearchResultItem SelectedSearchResult
        {
            get { return _selectedSearchResult; }
            set
            {
                _selectedSearchResult = value;
                SignalPropertyChanged(nameof(SelectedSearchResult));
                // Setting null, as RemoveResult does, only clears the selection and does not
                // navigate.
                if (value != null)
                {
                    NavigateTo(value);
                }
            }
        }

        public bool CanNavigateTo(object searchResult)
        {
            return searchResult is ISearchResultItem;
        }

        /// <summary>
        /// Shows where the result is (its page, its control).
        /// </summary>
        public void NavigateTo(object searchResult)
        {
            // The cast throws for anything that is not a result; CanNavigateTo is the guard for
            // commands. A result without a context goes to the active view's context.
            var searchResultItem = (ISearchResultItem)searchResult;
            (searchResultItem.SearchContext ?? ActiveSearchContext).NavigateTo(searchResultItem);
        }

        #endregion

        #region Search

        public bool CanSearch(object searchText)
        {
            // Uses the parameter when it is a string, else SearchText. A parameter of "" does not
            // fall back to SearchText, so the result is false.
            return !string.IsNullOrEmpty(searchText as string ?? SearchText);
        }

        /// <summary>
        /// Searches the chosen scope for the text (the parameter, else SearchText) with the options
        /// chosen; an invalid pattern is reported and leaves the results as they were.
        /// </summary>
        public virtual void Search(object searchText)
        {
            // Same choice as CanSearch, so an empty string parameter ends the search even when
            // SearchText is filled.
            string text = searchText as string ?? SearchText;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Regex regex;
            try
            {
                // Regular expressions win over wildcards, and neither gives an escaped literal
                // pattern. An ArgumentException from building the pattern is treated as an invalid
                // pattern.
                regex = UseRegularExpressions
                    ? RegexPatternBuilder.GetRegexPattern(text, MatchCase, MatchWholeWord)
                    : UseWildcards
                        ? RegexPatternBuilder.GetWildcardPattern(text, MatchCase, MatchWholeWord)
                        : RegexPatternBuilder.GetEscapedPattern(text, MatchCase, MatchWholeWord);
            }
            catch (ArgumentException exception)
            {
                // Returns before waiting and before clearing, so the old results and _lastRegex
                // stay as they were.
                _userInteraction.DisplayError("Search", "The search text is not a valid pattern.\n\n" + exception.Message);
                return;
            }

            // Paired with StopWaiting in the finally block, so an exception from a context's
            // Search still ends the wait.
            _userInteraction.Wait();
            try
            {
                // Old results are deselected and disposed before any new ones arrive.
                ClearResults();
                // These are set before the search runs, so if it throws they already describe the
                // new text while the list stays empty.
                _lastRegex = regex;
                LastSearchText = text;
                SignalPropertyChanged(nameof(LastSearchText));
                RememberTerm(SearchTerms, text);

                // With no scope selected (a context offering none), the search covers the entire
                // tool.
                var scope = SelectedSearchScope?.Scope ?? SearchScopeEnum.EntireTool;
                // EntireTool goes to the entire-tool context only when one exists; every other
                // scope goes to the active view's context. For example, CurrentPage is always
                // searched by the active view.
                var searchContext = scope == SearchScopeEnum.EntireTool && _entireToolSearchContext != null ? _entireToolSearchContext : ActiveSearchContext;
                foreach (var searchResult in searchContext.Search(regex, scope, GetCategories()))
                {
                    // Each result keeps the context that found it. Replace and navigation then
                    // return there even after the active view changes.
                    // UpdateActiveViewSearchContext and SearchableWindowClosed pick results by
                    // this value.
                    searchResult.SearchContext = searchContext;
                    if (searchResult is SearchableProperty searchableProperty)
                    {
                        // Gives the property this view model's OpenedInDesignMode and IsConnected.
                        searchableProperty.SearchStateService = this;
                    }

                    SearchResults.Add(searchResult);
                }

                // Telemetry is optional. Identifier and units count as searched when all
                // properties are looked in.
                _telemetry?.Search(text, MatchCase, MatchWholeWord, UseRegularExpressions, UseWildcards, scope.ToString(), LookInAllProperties || LookInIdentifier,
                    LookInAllProperties || LookInUnits, LookInParameterName, LookInDescription, OpenedInDesignMode);
            }
            finally
            {
                _userInteraction.StopWaiting();
            }

            // Reached only when the search completed; an early return or an exception skips it.
            SearchFinished();
        }

        /// <summary>
        /// Called once the results of a search are in.
        /// </summary>
        protected virtual void SearchFinished()
        {
        }

        private SearchableProperty.PropertyCategory[] GetCategories()
        {
            // Worked example: all properties off, identifier on, units off, help allowed and
            // chosen, parameter name not allowed. That gives [Identifier, Help], since the
            // disallowed parameter name follows LookInAllProperties, which is false.
            var categories = new List<SearchableProperty.PropertyCategory>();
            if (LookInAllProperties)
            {
                categories.AddRange(new[]
                {
                    SearchableProperty.PropertyCategory.Identifier, SearchableProperty.PropertyCategory.Units,
                    SearchableProperty.PropertyCategory.Other
                });
            }
            else
            {
                if (LookInIdentifier)
                {
                    categories.Add(SearchableProperty.PropertyCategory.Identifier);
                }

                if (LookInUnits)
                {
                    categories.Add(SearchableProperty.PropertyCategory.Units);
                }
            }

            // The filtered categories are looked in where the context allows them and they are
            // chosen, or where the context does not filter them at all.
            AddCategory(categories, SearchableProperty.PropertyCategory.Help, AllowHelpPropertyFiltering, LookInHelp);
            AddCategory(categories, SearchableProperty.PropertyCategory.ParameterName, AllowParameterNamePropertyFiltering, LookInParameterName);
            AddCategory(categories, SearchableProperty.PropertyCategory.Description, AllowDescriptionPropertyFiltering, LookInDescription);
            AddCategory(categories, SearchableProperty.PropertyCategory.ParameterValue, AllowParameterValuePropertyFiltering, LookInParameterValue);
            return categories.ToArray();
        }

        private void AddCategory(List<SearchableProperty.PropertyCategory> categories, SearchableProperty.PropertyCategory category, bool filtered, bool chosen)
        {
            // Where the context offers the filter, the user's choice decides. Where it does not,
            // the category is looked in only when all properties are.
            if (filtered ? chosen : LookInAllProperties)
            {
                categories.Add(category);
            }
        }

        #endregion

        #region Replace

        public bool CanReplaceAll()
        {
            // Needs replace mode allowed by the active context and at least one result.
            return IsReplacing && SearchResults.Count > 0;
        }

        /// <summary>
        /// Replaces the text found in every result.
        /// </summary>
        public void ReplaceAll()
        {
            // Logs LastSearchText, the text the results came from, not the current box.
            _telemetry?.Replace(LastSearchText, ReplacementText, "All");
            // A snapshot, because successful replacements remove items from SearchResults during
            // the loop. The async void call returns at its first await, so ReplaceAll returns
            // before the work is done.
            ReplaceAndShowErrorsAsync(SearchResults.ToArray());
        }

        public bool CanReplaceResult(object searchResult)
        {
            return IsReplacing && searchResult is ISearchResultItem;
        }

        /// <summary>
        /// Replaces the text found in one result.
        /// </summary>
        public void ReplaceResult(object searchResult)
        {
            _telemetry?.Replace(LastSearchText, ReplacementText, "Item");
            // The cast throws for anything that is not a result; CanReplaceResult guards the
            // command.
            ReplaceAndShowErrorsAsync(new[] { (ISearchResultItem)searchResult });
        }

        public bool CanSkipResult(object searchResult)
        {
            return IsReplacing && searchResult is ISearchResultItem;
        }

        /// <summary>
        /// Takes a result off the list without replacing its text.
        /// </summary>
        public void SkipResult(object searchResult)
        {
            _telemetry?.SkipReplace(LastSearchText, ReplacementText, "Item");
            // Removes and disposes the result without touching its text.
            RemoveResult((ISearchResultItem)searchResult);
        }

        /// <summary>
        /// Replaces the text found in the results; a result replaced leaves the list, one that
        /// failed stays with its error, and the failures are reported together.
        /// </summary>
        protected async void ReplaceAndShowErrorsAsync(ISearchResultItem[] searchResults)
        {
            // Nothing happens before the first search or with no results, not even remembering the
            // replace term.
            if (_lastRegex == null || searchResults.Length == 0)
            {
                return;
            }

            // A null replacement becomes "", which deletes the matched text. "" is also remembered
            // as a term.
            string replacementText = ReplacementText ?? string.Empty;
            RememberTerm(ReplaceTerms, replacementText);
            _userInteraction.Wait();
            var failures = new List<ISearchResultItem>();
            try
            {
                foreach (var searchResult in searchResults)
                {
                    // The window is repainted between the results of a long replace.
                    await Task.Yield();
                    // Uses the stamped context, so a result found by the entire-tool context is
                    // replaced there even if the active view changed.
                    var searchContext = searchResult.SearchContext ?? ActiveSearchContext;
                    // A context that disallows replacing counts as a failure without Replace being
                    // called.
                    if (searchContext.AllowReplace && searchContext.Replace(searchResult, _lastRegex, replacementText))
                    {
                        // Only successful results leave the list; failures stay so the user can
                        // see them.
                        RemoveResult(searchResult);
                    }
                    else
                    {
                        failures.Add(searchResult);
                    }
                }
            }
            finally
            {
                _userInteraction.StopWaiting();
            }

            // Reported after StopWaiting, one line per failure, such as "Title (read-only)" when
            // ReplacementError is set or just "Title" when it is not.
            if (failures.Count > 0)
            {
                _userInteraction.DisplayError("Replace", "The text could not be replaced in:\n\n" +
                    string.Join("\n", failures.Select(failure => failure.FullText + (string.IsNullOrEmpty(failure.ReplacementError) ? string.Empty : " (" + failure.ReplacementError + ")"))));
            }
        }

        /// <summary>
        /// Takes a result off the list.
        /// </summary>
        protected void RemoveResult(ISearchResultItem searchResult)
        {
            // Deselect first so the selection never points at a removed item; the null set does
            // not navigate.
            if (ReferenceEquals(SelectedSearchResult, searchResult))
            {
                SelectedSearchResult = null;
            }

            // The item is disposed after leaving the list, so the view model ends the life of any
            // disposable result it listed.
            SearchResults.Remove(searchResult);
            (searchResult as IDisposable)?.Dispose();
        }

        #endregion

        #region The windows searched

        /// <summary>
        /// Another window (view) became the one searched: the active view's results belong to the
        /// window before, so they go; the mode is the one asked for.
        /// </summary>
        public void UpdateActiveViewSearchContext(SearchContext activeViewSearchContext)
        {
            // The old context's navigation selection is cleared before the context is swapped out.
            _activeViewSearchContext.ClearNavigationSelection();
            // Only results of the outgoing active-view context go; entire-tool results stay. The
            // ToArray copy is needed because RemoveResult changes the collection.
            foreach (var searchResult in SearchResults.Where(result => result.SearchContext == _activeViewSearchContext).ToArray())
            {
                RemoveResult(searchResult);
            }

            _activeViewSearchContext = activeViewSearchContext;
            // Goes through the setter so Mode and IsReplacing are both raised.
            Mode = activeViewSearchContext.SearchMode;
            // Keeps the chosen scope if the new context offers it.
            UpdateSearchScopes();
            // These getters read the active context, so bound views must be told after the swap.
            SignalPropertyChanged(nameof(AllowHelpPropertyFiltering));
            SignalPropertyChanged(nameof(AllowParameterNamePropertyFiltering));
            SignalPropertyChanged(nameof(AllowDescriptionPropertyFiltering));
            SignalPropertyChanged(nameof(AllowParameterValuePropertyFiltering));
            SignalPropertyChanged(nameof(DisplayPropertyNames));
        }

        /// <summary>
        /// True when the search goes to the window of that navigation service.
        /// </summary>
        public bool IsCurrentNavigationService(ISearchNavigationService searchNavigationService)
        {
            return _activeViewSearchContext.IsAssociatedWith(searchNavigationService);
        }

        /// <summary>
        /// A window searched has closed: its results go.
        /// </summary>
        public void SearchableWindowClosed(ISearchNavigationService searchNavigationService)
        {
            // Results with no context are kept. Results of either context are removed when that
            // context belongs to the closed window.
            foreach (var searchResult in SearchResults.Where(result => result.SearchContext != null && result.SearchContext.IsAssociatedWith(searchNavigationService)).ToArray())
            {
                RemoveResult(searchResult);
            }
        }

        #endregion

        public void Dispose()
        {
            if (_applicationStateService != null)
            {
                // Without this, the state service would keep calling into a disposed view model.
                _applicationStateService.PropertyChanged -= ApplicationStatePropertyChanged;
            }

            // Disposes every listed result and clears both contexts' navigation selections.
            ClearResults();
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private SearchContext ActiveSearchContext => _activeViewSearchContext;

        /// <summary>
        /// With no state service, the regular, non-quick-tool settings are used.
        /// </summary>
        private bool IsQuickTool => _applicationStateService != null && _applicationStateService.IsQuickToolOpen;

        private void UpdateSearchScopes()
        {
            // Remembered as an enum because the rebuilt list holds new SearchScope objects. For
            // example, CurrentPage selected and a new context offering [EntireTool, CurrentView]
            // gives EntireTool. An empty list gives null.
            var selectedScope = _selectedSearchScope?.Scope;
            _searchScopes = ActiveSearchContext.AllowedSearchScopes.Select(scope => new SearchScope(scope)).ToArray();
            SignalPropertyChanged(nameof(SearchScopes));
            SignalPropertyChanged(nameof(AllowScopeSelection));
            SelectedSearchScope = _searchScopes.FirstOrDefault(scope => scope.Scope == selectedScope) ?? _searchScopes.FirstOrDefault();
        }

        private void ClearResults()
        {
            // Both contexts are cleared, since results may come from either.
            _activeViewSearchContext.ClearNavigationSelection();
            _entireToolSearchContext?.ClearNavigationSelection();
            // A copy is iterated because RemoveResult changes SearchResults.
            foreach (var searchResult in SearchResults.ToArray())
            {
                RemoveResult(searchResult);
            }
        }

        private static void RememberTerm(ObservableCollection<string> terms, string term)
        {
            // Removing then inserting moves a repeat to the top: ["b","a"] plus "a" gives
            // ["a","b"]. Matching uses string equality, which is case-sensitive, so "abc" and
            // "ABC" are both kept.
            terms.Remove(term);
            terms.Insert(0, term);
            // Keeps the newest 20; the oldest at the end are dropped.
            while (terms.Count > MaximumTermCount)
            {
                terms.RemoveAt(terms.Count - 1);
            }
        }

        /// <summary>
        /// The results were found in the mode the window opened in; when the mode changes they no
        /// longer tell what is shown, so they go.
        /// </summary>
        private void ApplicationStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Designing clears results; other state changes are ignored.
            if (e.PropertyName == nameof(IApplicationStateService.Designing))
            {
                ClearResults();
            }
        }
    }
}
