/*
 * Shows the rows of a settings data grid descriptor as a tree of parameter names, with one row
 * view model behind each leaf, and keeps that tree in step with the descriptor's rows.
 * SynchronizeTreeAsync compares the descriptor's rows with the leaves already built. It disposes
 * the view models of rows that have gone and creates typed view models for new rows. Each new view
 * model is parked in a field so that Build, reached through this object acting as the tree's node
 * factory, can wrap it in a leaf. Sorting writes a reordered row list back to the descriptor.
 * Filtering waits until the criteria text has stopped changing, then marks each leaf as included
 * or excluded, while the longer steps hold the user interaction in a wait state that a finally
 * block releases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.Settings;
using Obtanix.ToolKitCore.Tool;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Settings
{
    // The parameter tree of the settings editors is 015's (Obtanix.ToolDesigner), not the designer's of this assembly.
    using ToolDesigner = Obtanix.ToolDesigner;

    /// <summary>
    /// Serves three roles at once: component view model for the settings editor, node factory for
    /// the delimited-name parameter tree, and holder of the grid's column configuration.
    /// </summary>
    public class GenericSettingsEditorTreeViewModel : ToolKit.Tool.ComponentViewModelBase, ToolDesigner.ParameterTree.DelimitedNameTree.IParameterTreeNodeFactory, ISettingsColumnsConfigurationViewModel
    {
        #region Constructors

        /// <summary>
        /// The tree is built here only when the descriptor already has rows; later changes arrive
        /// through AddingOrRemovingChildrenFinished. SynchronizeTreeAsync enters the wait state and
        /// then yields at its first await, so the rest of this constructor runs before any node is
        /// built.
        /// </summary>
        public GenericSettingsEditorTreeViewModel(SettingsDataGridDescriptor descriptor,
            SettingsColumnsConfiguration settingsColumnsConfiguration,
            ParameterDocumentUserRegistry registry, PagesViewModel pagesViewModel,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(descriptor, serviceProvider)
        {
            DataGridDescriptor = descriptor;
            _registry = registry;
            _pagesViewModel = pagesViewModel;
            _pollingGroupProvider = pollingGroupProvider;
            _userInteraction = userInteraction;
            if (descriptor.Rows.Count > 0)
            {
                SynchronizeTreeAsync();
            }
            _columnsConfiguration = settingsColumnsConfiguration;
            DataGridDescriptor.AddingOrRemovingChildrenFinished += AddingOrRemovingRowsFinished;

            // When the service provider has no GAP API service this stays null, and
            // IsGapApiAvailable then always reports false.
            _gapApiService = serviceProvider.GetService(typeof(IGapApiService)) as IGapApiService;

            // The timer is created and given its interval here but is not started; only the
            // FilterCriteria setter starts it.
            _filterTimer = new Timer(FilterTimerElapsed, FilterTimerException, SynchronizationContextProvider.Singleton.Context);
            _filterTimer.Interval = FilterTimeout;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unsubscribing first stops the descriptor from starting another tree resync on an object
        /// being torn down. The row view models are then disposed through the whole tree.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (DataGridDescriptor != null)
            {
                DataGridDescriptor.AddingOrRemovingChildrenFinished -= AddingOrRemovingRowsFinished;
            }

            if (_filterTimer != null)
            {
                _filterTimer.Dispose();
                _filterTimer = null;
            }

            foreach (var node in _genericSettingsEditorTree)
            {
                DisposeRowViewModel(node);
            }
        }

        /// <summary>
        /// Walks the tree depth first, detaching this object's handler from each leaf's view model
        /// before disposing it so the disposed view model no longer calls back here. Folder nodes
        /// are only recursed into.
        /// </summary>
        private void DisposeRowViewModel(ToolDesigner.ParameterTree.TreeNode treeNode)
        {
            var leafNode = treeNode as GenericSettingsEditorLeafNode;

            if (leafNode != null)
            {
                leafNode.RowDescriptorViewModel.PropertyChanged -= RowDescriptorViewModel_PropertyChanged;
                leafNode.RowDescriptorViewModel.Dispose();
            }

            foreach (var subNode in treeNode.Nodes)
            {
                DisposeRowViewModel(subNode);
            }
        }

        #endregion

        #region Fields
        
        private readonly IUserInteraction _userInteraction;
        private readonly PagesViewModel _pagesViewModel;
        private readonly ParameterDocumentUserRegistry _registry;
        private readonly ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;
        private readonly IGapApiService _gapApiService;
        /// <summary>
        /// Holds the leaf and folder nodes keyed by parameter name; selection, filtering and
        /// lookups all read from this one tree.
        /// </summary>
        private GenericSettingsEditorTree _genericSettingsEditorTree = new GenericSettingsEditorTree();
        /// <summary>
        /// Hand-off slot between SynchronizeTreeAsync and Build: it holds the view model for the
        /// leaf that the tree is about to create.
        /// </summary>
        private DataGridRowDescriptorViewModel _addingViewModel;

        private DataGridRowsSortType _sortType;
        private SortDirection _sortDirection;
        private string _filterCriteria;
        /// <summary>
        /// Text that the last filtering pass actually used, as opposed to _filterCriteria, which
        /// follows every keystroke.
        /// </summary>
        private string _applitedFilterCriteria;
        /// <summary>
        /// Copy of the criteria taken when a filtering pass finishes; CanClearFilterCriteria
        /// compares the current text against it.
        /// </summary>
        private string _previousFilterCriteria;

        /// <summary>
        /// Debounce interval given to the filter timer; filtering starts only after the criteria
        /// have been left unchanged this long.
        /// </summary>
        private const int FilterTimeout = 1500;
        private Timer _filterTimer;

        private SettingsColumnsConfiguration _columnsConfiguration;

        #endregion

        #region Properties
        

        public SettingsColumnsConfiguration ColumnsConfiguration
        {
            get { return _columnsConfiguration; }
            set
            {
                _columnsConfiguration = value;
                SignalPropertyChanged("ColumnsConfiguration");
            }
        }

        public ToolDesigner.ParameterTree.TreeNode RootTreeNode
        {
            get { return _genericSettingsEditorTree?.RootNode; }
        }

        public DataTemplateSelector SettingsTreeValueCellTemplateSelector { get; } = new GenericSettingsEditorTreeValueCellTemplateSelector();

        private ToolDesigner.ParameterTree.TreeNode _selectedNode = null;
        /// <summary>
        /// The setter also raises IsGapApiAvailable so that bound commands re-check GAP
        /// availability whenever the selection changes.
        /// </summary>
        public ToolDesigner.ParameterTree.TreeNode SelectedNode
        {
            get
            {
                return _selectedNode;
            }
            set
            {
                _selectedNode = value;
                SignalPropertyChanged("SelectedNode");
                SignalPropertyChanged("IsGapApiAvailable");
            }
        }

        /// <summary>
        /// True only when exactly one node is selected, that node is a leaf, and the service exists
        /// and reports itself available. For example, two selected leaves give false, and so does a
        /// single selected folder.
        /// </summary>
        public override bool IsGapApiAvailable
        {
            get
            {
                if (SelectedTreeNodes.Count() > 1)
                {
                    return false;
                }
                if (SelectedTreeNodes.FirstOrDefault(node => node is GenericSettingsEditorLeafNode) == null)
                {
                    return false;
                }
                return _gapApiService != null && _gapApiService.IsAvailable;
            }
        }
        public override bool CanGoToGap()
        {
            return IsGapApiAvailable;
        }

        /// <summary>
        /// Sends the escaped parameter name of the selected leaf to the service, together with the
        /// user interaction.
        /// </summary>
        public override void GoToGap()
        {
            var leafNode = SelectedTreeNodes.FirstOrDefault(node => node is GenericSettingsEditorLeafNode) as GenericSettingsEditorLeafNode;
            _gapApiService?.GoToField(leafNode.RowDescriptorViewModel.ParameterName.EscapedName, _userInteraction);
        }

        /// <summary>
        /// Current sort type for settings rows
        /// </summary>
        public DataGridRowsSortType SortType
        {
            // Picking the current sort type again flips the direction, while picking a different
            // type resets it to ascending. For example, Units ascending followed by Units gives
            // Units descending, and then Identifier gives Identifier ascending. Only SortType is
            // signalled, not SortDirection.
            get { return _sortType; }
            set
            {
                if (value == _sortType)
                {
                    if (_sortDirection == SortDirection.Ascending)
                    {
                        _sortDirection = SortDirection.Descending;
                    }
                    else
                    {
                        _sortDirection = SortDirection.Ascending;
                    }
                }
                else
                {
                    _sortDirection = SortDirection.Ascending;
                }
                _sortType = value;
                SignalPropertyChanged("SortType");
            }
        }

        /// <summary>
        /// Current sort direction for settings rows
        /// </summary>
        public SortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                _sortDirection = value;
                SignalPropertyChanged("SortDirection");
            }
        }

        /// <summary>
        /// Current filter criteria
        /// </summary>
        public string FilterCriteria
        {
            // Stopping and restarting the timer on every change debounces typing: no filtering
            // runs until the text has stayed unchanged for FilterTimeout. CanClearFilterCriteria
            // is raised here because any edit makes the text differ from the last applied
            // criteria.
            get { return _filterCriteria; }
            set
            {
                _filterTimer.Stop();
                _filterCriteria = value;
                SignalPropertyChanged("FilterCriteria");
                SignalPropertyChanged("CanClearFilterCriteria");
                _filterTimer.Start();
            }
        }

        /// <summary>
        /// Current filter criteria that has been applied
        /// </summary>
        public string AppliedFilterCriteria
        {
            get { return _applitedFilterCriteria; }
            set
            {
                _applitedFilterCriteria = value;
                SignalPropertyChanged("AppliedFilterCriteria");
            }
        }

        public int FilteredSettingsCount
        {
            // Counts only the leaves the last filtering pass marked as included; folder nodes are
            // never counted.
            get { return _genericSettingsEditorTree.AllLeafNodes.Where(leafNode => leafNode.IncludedInFiltering == true).Count(); }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds or removed specified parameter descriptors
        /// </summary>
        /// <param name="addedRowDescriptors"></param>
        /// <param name="removedRowDescriptors"></param>
        public void AddRemoveDataGridRows(IEnumerable<DataGridRowDescriptor> addedRowDescriptors, IEnumerable<DataGridRowDescriptor> removedRowDescriptors)
        {
            // Works on a copy of the rows and writes the result back with a single ReplaceRows
            // call. Removals come first, so a row that is both removed and added ends up at its
            // sorted position.
            var rows = new List<DataGridRowDescriptor>(DataGridDescriptor.Rows);
            foreach (var row in removedRowDescriptors)
            {
                rows.Remove(row);
            }

            var comparer = CreateComparer();
            foreach (var row in addedRowDescriptors)
            {
                // Fast paths: append when the list is empty, when no sort is active (the comparer
                // is null), or when the row sorts at or after the last row. Prepend when it sorts
                // at or before the first row. With no comparer, added rows keep the order they
                // were given in.
                if (rows.Count == 0 || comparer == null || comparer.Compare(rows[rows.Count - 1], row) <= 0)
                {
                    rows.Add(row);
                }
                else if (comparer.Compare(rows[0], row) >= 0)
                {
                    rows.Insert(0, row);
                }
                else
                {
                    // BinarySearch returns the bitwise complement of the insertion point when
                    // there is no equal element. For example, when adding D to rows A, C, E sorted
                    // by name, it returns ~2 (that is -3), which becomes index 2, so D lands
                    // before E.
                    var index = rows.BinarySearch(row, comparer);
                    if (index < 0)
                    {

                        index = ~index;
                    }
                    rows.Insert(index, row);
                }
            }
            DataGridDescriptor.ReplaceRows(rows);
        }

        /// <summary>
        /// Sorts all settings rows
        /// </summary>
        /// <param name="sortType"></param>
        public async void Sort(DataGridRowsSortType sortType)
        {
            SortType = sortType;
            try
            {
                _userInteraction.Wait();
                // Yields once after entering the wait state, so the wait is in effect before the
                // reordering work runs.
                await Task.Delay(10);
                var comparer = CreateComparer();

                if (comparer == null)
                {
                    // When no comparer matches the sort type and direction, the row order is left
                    // as it is; the finally block still releases the wait.
                    return;
                }

                // OrderBy is a stable sort, so rows that compare equal keep their current relative
                // order.
                var rows = DataGridDescriptor.Rows.OrderBy(row => row, comparer).ToList();
                DataGridDescriptor.ReplaceRows(rows);
            }
            finally
            {
                // The wait state is released even when the await completes after disposal, so
                // each Wait has its StopWaiting.
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Called after filter is applied
        /// </summary>
        public void FilterApplied()
        {
            SignalPropertyChanged("FilteredSettingsCount");
        }

        /// <summary>
        /// Filters settings by filter criteria
        /// </summary>
        public void Filter()
        {
            // Starts filtering straight away without awaiting it, bypassing the debounce timer.
            FilterAsync();
        }

        private async void FilterAsync()
        {
            try
            {
                _userInteraction?.Wait();
                // Yields after the wait starts. The disposal check that follows covers the case
                // where this object was disposed during the delay.
                await Task.Delay(100);
                if (IsDisposed)
                {
                    return;
                }
                // The criteria are copied to AppliedFilterCriteria once at the start, so edits
                // made during this pass do not affect it.
                AppliedFilterCriteria = FilterCriteria;
                // The settings whose parameter name holds the text applied stay in the filtered list.
                var treeNodeFilter = new TreeNodeFilter { Value = AppliedFilterCriteria };
                // Each leaf gets its IncludedInFiltering flag from the filter's verdict; a leaf
                // counts as included only when the result equals the filter's included result.
                _genericSettingsEditorTree.AllLeafNodes.ForEach(leafNode => leafNode.IncludedInFiltering = treeNodeFilter.Filter(leafNode, null) == treeNodeFilter.IncludedFilterResult);
                // Stopping the timer discards a debounce tick that was still pending for the same
                // text. Recording the previous criteria lets CanClearFilterCriteria become true.
                _filterTimer.Stop();
                _previousFilterCriteria = FilterCriteria;
            }
            finally
            {
                if (!IsDisposed)
                {
                    // FilterRequested is raised whether filtering succeeded or failed, but never
                    // after disposal. When the method returns early because of disposal, the two
                    // notifications after this block are skipped as well.
                    FilterRequested?.Invoke();
                }
                _userInteraction.StopWaiting();
            }
            SignalPropertyChanged("CanClearFilterCriteria");
            SignalPropertyChanged("FilteredSettingsCount");
        }

        public bool CanClearFilterCriteria
        {
            get
            {
                // True only while non-empty criteria are exactly the ones last applied. For
                // example, after "speed" is applied this is true; typing "speedx" makes it false
                // until the timer applies the new text.
                return !String.IsNullOrEmpty(FilterCriteria) && FilterCriteria == _previousFilterCriteria;
            }
        }

        /// <summary>
        /// Clears filter criteria
        /// </summary>
        public void ClearFilterCriteria()
        {
            // Setting FilterCriteria restarts the debounce timer, so a filtering pass with the
            // empty text is still scheduled. Meanwhile every leaf is marked as included straight
            // away.
            FilterCriteria = string.Empty;
            AppliedFilterCriteria = String.Empty;
            _previousFilterCriteria = String.Empty;
            _genericSettingsEditorTree.AllLeafNodes.ForEach(leafNode => leafNode.IncludedInFiltering = true);
            SignalPropertyChanged("FilteredSettingsCount");
        }

        /// <summary>
        /// Expands all tree nodes
        /// </summary>
        public void ExpandAll()
        {
            // Starts from the root's children rather than the root, so the root node's own
            // expanded state is left alone. CollapseAll below does the same.
            foreach(var node in _genericSettingsEditorTree.RootNode.Nodes)
            {
                node.ExpandAll();
            }
        }

        /// <summary>
        /// Collapses all tree nodes
        /// </summary>
        public void CollapseAll()
        {
            foreach (var node in _genericSettingsEditorTree.RootNode.Nodes)
            {
                node.CollapseAll();
            }
        }

        #endregion

        public SettingsDataGridDescriptor DataGridDescriptor { get; private set; }

        /// <summary>
        /// Settings rows that are currently selected
        /// </summary>
        public IEnumerable<ToolDesigner.ParameterTree.TreeNode> SelectedTreeNodes
        {
            // Falls back to an empty list so callers such as IsGapApiAvailable can always
            // enumerate.
            get
            {
                if (_genericSettingsEditorTree != null)
                {
                    return _genericSettingsEditorTree.SelectedItems;
                }
                return new List<ToolDesigner.ParameterTree.TreeNode>(0);
            }
        }

        protected async void SynchronizeTreeAsync()
        {
            // The wait begins before the try block, and the finally block releases it once on
            // every path, including an exception or a break on disposal.
            _userInteraction.Wait();
            try
            {
                await Task.Delay(200);
                // Maps each existing leaf's descriptor to its view model. Each descriptor may back
                // at most one leaf, because Dictionary.Add throws on a repeated key.
                var viewModels = new Dictionary<DataGridRowDescriptor, DataGridRowDescriptorViewModel>();

                foreach (var node in _genericSettingsEditorTree.AllNodes)
                {
                    var treeNode = node as GenericSettingsEditorLeafNode;

                    if (treeNode != null)
                    {
                        viewModels.Add((DataGridRowDescriptor)treeNode.RowDescriptorViewModel.Descriptor, treeNode.RowDescriptorViewModel);
                    }
                }

                var persistedViewModels = new Dictionary<DataGridRowDescriptor, DataGridRowDescriptorViewModel>();

                // Rows still present in the descriptor move from viewModels to
                // persistedViewModels, so what remains in viewModels afterwards is exactly the
                // rows that were removed.
                foreach (var descriptor in DataGridDescriptor.Rows)
                {
                    if (viewModels.ContainsKey(descriptor))
                    {
                        persistedViewModels.Add(descriptor, viewModels[descriptor]);
                        viewModels.Remove(descriptor);
                    }
                }

                foreach (var removedViewModel in viewModels)
                {
                    // Undoes the provider registration made for new rows below, then removes the
                    // leaf by parameter name and disposes its view model.
                    TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(removedViewModel.Key), removedViewModel.Key);
                    var treeNode = _genericSettingsEditorTree.RemoveNode(removedViewModel.Value.ParameterName) as GenericSettingsEditorLeafNode;

                    if (treeNode != null)
                    {
                        treeNode.RowDescriptorViewModel.PropertyChanged -= RowDescriptorViewModel_PropertyChanged;
                        treeNode.RowDescriptorViewModel.Dispose();
                    }
                }

                foreach (var descriptor in DataGridDescriptor.Rows)
                {
                    // Stops adding rows once disposed. The rows already added stay, and the
                    // finally block still runs.
                    if (IsDisposed)
                    {
                        break;
                    }
                    if (!persistedViewModels.ContainsKey(descriptor))
                    {
                        // Registers a provider from the factory for this exact descriptor
                        // instance, so TypeDescriptor queries on it go through that provider until
                        // the row is removed above.
                        TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_pagesViewModel, ServiceProvider, 1), descriptor);
                        DataGridRowDescriptorViewModel viewModel = null;

                        // Picks the view model class from the descriptor's runtime type, and the
                        // first matching test wins; unmatched types fall back to the base row view
                        // model. The array, function button, momentary button and base
                        // constructors take the polling provider before the visibility callback,
                        // while the others take them the other way round.
                        if (descriptor is DataGridNumericRowDescriptor)
                        {
                            viewModel = new DataGridNumericRowDescriptorViewModel((DataGridNumericRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                               InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridEnumerationRowDescriptor)
                        {
                            viewModel = new DataGridEnumerationRowDescriptorViewModel((DataGridEnumerationRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridStringRowDescriptor)
                        {
                            viewModel = new DataGridStringRowDescriptorViewModel((DataGridStringRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridDateTimeRowDescriptor)
                        {
                            viewModel = new DataGridDateTimeRowDescriptorViewModel((DataGridDateTimeRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridTimespanRowDescriptor)
                        {
                            viewModel = new DataGridTimespanRowDescriptorViewModel((DataGridTimespanRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridArrayRowDescriptor)
                        {
                            viewModel = new DataGridArrayRowDescriptorViewModel((DataGridArrayRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                _pollingGroupProvider, InvalidateRowsVisibilityRequested, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridFunctionButtonRowDescriptor)
                        {
                            viewModel = new DataGridFunctionButtonRowDescriptorViewModel((DataGridFunctionButtonRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                _pollingGroupProvider, InvalidateRowsVisibilityRequested, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridMomentaryButtonRowDescriptor)
                        {
                            viewModel = new DataGridMomentaryButtonRowDescriptorViewModel((DataGridMomentaryButtonRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                _pollingGroupProvider, InvalidateRowsVisibilityRequested, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridLookupTable2DRowDescriptor)
                        {
                            viewModel = new DataGridLookupTable2DRowDescriptorViewModel((DataGridLookupTable2DRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridLookupTable3DRowDescriptor)
                        {
                            viewModel = new DataGridLookupTable3DRowDescriptorViewModel((DataGridLookupTable3DRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridLogicManagerRowDescriptor)
                        {
                            viewModel = new DataGridLogicManagerRowDescriptorViewModel((DataGridLogicManagerRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else if (descriptor is DataGridStructureRowDescriptor)
                        {
                            viewModel = new DataGridStructureRowDescriptorViewModel((DataGridStructureRowDescriptor)descriptor, 0, DataGridDescriptor, _registry,
                                InvalidateRowsVisibilityRequested, _pollingGroupProvider, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        else
                        {
                            viewModel = new DataGridRowDescriptorViewModel(descriptor, 0, DataGridDescriptor, _registry, _pollingGroupProvider,
                                InvalidateRowsVisibilityRequested, ServiceProvider, _userInteraction, false, false);
                            viewModel.PropertyChanged += RowDescriptorViewModel_PropertyChanged;
                        }
                        // AddNode receives this object as the node factory, and Build reads
                        // _addingViewModel to make the leaf, so it must be assigned before the
                        // call.
                        _addingViewModel = viewModel;
                        _genericSettingsEditorTree.AddNode(viewModel.ParameterName, this);
                        _addingViewModel.IsVisible = true;
                    }
                }
            }
            finally
            {
                // The root and the filtered count are signalled on every exit path, so bindings
                // refresh even after a partial resync.
                SignalPropertyChanged("RootTreeNode");
                SignalPropertyChanged("FilteredSettingsCount");
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Searches depth first from the root and returns the first leaf whose parameter name
        /// matches. It returns null when no leaf matches or when the match's descriptor is not a
        /// DataGridRowDescriptor.
        /// </summary>
        public DataGridRowDescriptor GetMatchingDescriptor(ParameterName name)
        {
            return GetMatchingDescriptor(name, _genericSettingsEditorTree.RootNode);
        }

        private DataGridRowDescriptor GetMatchingDescriptor(ParameterName name, ToolDesigner.ParameterTree.TreeNode treeNode)
        {
            if (treeNode is GenericSettingsEditorFolderNode)
            {
                foreach(var childNode in treeNode.Nodes)
                {
                    var descriptor = GetMatchingDescriptor(name, childNode);
                    if (descriptor != null)
                    {
                        return descriptor;
                    }
                }
            }
            var leafNode = treeNode as GenericSettingsEditorLeafNode;
            // Matching uses ParameterName's == operator, so equality follows that type's
            // definition.
            if (leafNode != null && ((GenericSettingsEditorLeafNode)treeNode).RowDescriptorViewModel.ParameterName == name)
            {
                return leafNode.RowDescriptorViewModel.Descriptor as DataGridRowDescriptor;
            }
            return null;
        }

        #region SettingsTreeViewModel Method implementation

        /// <summary>
        /// Wraps the parked view model in a new leaf. The leaf's navigation callback forwards the
        /// node path to NavigationRequested and does nothing when there are no subscribers.
        /// </summary>
        public ToolDesigner.ParameterTree.TreeNode Build(string name, ToolDesigner.ParameterTree.TreeNode parent)
        {
            return new GenericSettingsEditorLeafNode(name, parent, _addingViewModel, (nodePath) => NavigationRequested?.Invoke(nodePath));
        }

        #endregion

        /// <summary>
        /// Descending comparers are the ascending ones with the operands swapped. Identifier,
        /// units, description and group name are compared as strings, so identifiers 9 and 10 sort
        /// as "10" before "9". A sort type outside these five yields null, which callers treat as
        /// leaving the order alone.
        /// </summary>
        private IComparer<DataGridRowDescriptor> CreateComparer()
        {
            if (SortDirection == SortDirection.Ascending)
            {
                if (SortType == DataGridRowsSortType.Identifier)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r1.Identifier.ToString().CompareTo(r2.Identifier.ToString()));
                }
                if (SortType == DataGridRowsSortType.ParameterName)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r1.ParameterName.CompareTo(r2.ParameterName));
                }
                if (SortType == DataGridRowsSortType.Units)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r1.Units.ToString().CompareTo(r2.Units.ToString()));
                }
                if (SortType == DataGridRowsSortType.Description)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r1.Description.ToString().CompareTo(r2.Description.ToString()));
                }
                if (SortType == DataGridRowsSortType.GroupName)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r1.GroupName.ToString().CompareTo(r2.GroupName.ToString()));
                }
            }
            else if (SortDirection == SortDirection.Descending)
            {
                if (SortType == DataGridRowsSortType.Identifier)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r2.Identifier.ToString().CompareTo(r1.Identifier.ToString()));
                }
                if (SortType == DataGridRowsSortType.ParameterName)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r2.ParameterName.CompareTo(r1.ParameterName));
                }
                if (SortType == DataGridRowsSortType.Units)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r2.Units.ToString().CompareTo(r1.Units.ToString()));
                }
                if (SortType == DataGridRowsSortType.Description)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r2.Description.ToString().CompareTo(r1.Description.ToString()));
                }
                if (SortType == DataGridRowsSortType.GroupName)
                {
                    return Comparer<DataGridRowDescriptor>.Create((r1, r2) => r2.GroupName.ToString().CompareTo(r1.GroupName.ToString()));
                }
            }
            return null;
        }

        /// <summary>
        /// Every finished add or remove on the descriptor triggers a full resync of the tree
        /// against its rows.
        /// </summary>
        private void AddingOrRemovingRowsFinished()
        {
            SynchronizeTreeAsync();
        }

        private void InvalidateRowsVisibilityRequested()
        {
        }

        private void RowDescriptorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public event Action<string> NavigationRequested;
        public event Action FilterRequested;

        public void SetAsDefaultColumnsConfiguration()
        {
            // Stores a deep copy so that later edits to the current configuration do not change
            // the saved default.
            WpfApplicationProperties.Singleton.DefaultSettingsColumnsConfiguration = ColumnsConfiguration.DeepCopy();
        }

        public void RestoreDefaultColumnsConfiguration()
        {
            // Copies the default out before assigning it, so editing the columns leaves the stored
            // default untouched; the setter raises the change.
            ColumnsConfiguration = WpfApplicationProperties.Singleton.DefaultSettingsColumnsConfiguration.DeepCopy();
        }

        private void FilterTimerElapsed()
        {
            // The timer is stopped before filtering so it cannot fire again while the pass is
            // running.
            _filterTimer.Stop();
            FilterAsync();
        }

        private void FilterTimerException(Exception exception)
        {
            // Exceptions from the timer callback end up here and are only written to the trace
            // output.
            Trace.WriteLine(String.Format("Error filtering. {0}", exception));
        }
    }
}
