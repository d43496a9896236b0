/*
 * Presents a data grid descriptor's rows as a bindable collection of row view models that can be
 * grouped, and keeps that collection in step with the descriptor. Reorders, bulk add/remove and
 * sort requests all lead to SynchronizeRowDescriptorViewModelsAsync. It reuses existing row view
 * models by descriptor, builds a type-specific one for each new row, restores the selection and
 * refreshes the grouped collection view. Two flags coordinate this: _isAddingRows suppresses
 * rebuilds while rows are moved or added in bulk, and _buildingRowViewModels drops row visibility
 * requests during a rebuild. Sorting reorders the descriptor's rows inside each group and
 * alternates direction on repeated requests. The selection also feeds the trend and GAP commands,
 * and column settings are edited on a private copy that is written back to the descriptor whenever
 * it is valid.
 */
using ActiproSoftware.Windows.Extensions;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.DataAccess;
using Obtanix.Localize;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Tool {
    /// <summary>
    /// View model for a <see cref="DataGridDescriptor"/>.
    /// </summary>
    public class DataGridViewModel : ComponentViewModelBase {
        /// <summary>
        /// Private working copy of the descriptor's column configuration.
        /// ColumnsConfigurationPropertyChanged copies edits made here back to the descriptor, so
        /// the view never edits the descriptor's own instance.
        /// </summary>
        private DataGridColumnsConfiguration m_columnsConfiguration;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Backing store for RowDescriptorViewModels and the source of RowDescriptorCollectionView.
        /// Each rebuild clears and refills it rather than editing it in place.
        /// </summary>
        private readonly ObservableCollection<DataGridRowDescriptorViewModel> _allRowDescriptorViewModels = new ObservableCollection<DataGridRowDescriptorViewModel>();
        private readonly PagesViewModel _pagesViewModel;
        private readonly ParameterDocumentUserRegistry _registry;
        private readonly ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;
        private readonly bool _allowPropertyEditingInColumns;
        private readonly IGapApiService _gapApiService;
        /// <summary>
        /// Invoked through InvalidateRowsVisibilityRequested when a row view model asks for row
        /// visibility to be recomputed. It is a public delegate field, so the owner assigns the
        /// handler directly.
        /// </summary>
        public System.Action InvalidateRowsVisibility;
        /// <summary>
        /// True while rows are reordered by a sort or added/removed in bulk. While it is set,
        /// ChildrenOrderChanged and SynchronizeRowDescriptorViewModelsAsync return at once, so many
        /// intermediate changes end in a single rebuild.
        /// </summary>
        private bool _isAddingRows;
        /// <summary>
        /// True while a rebuild creates row view models, so visibility requests raised during their
        /// construction are ignored.
        /// </summary>
        private bool _buildingRowViewModels;

        /// <summary>
        /// The registry, polling-group provider, user interaction and allowPropertyEditingInColumns
        /// are passed on to every row view model the rebuild creates. The pages view model is used
        /// to build each row's type-description provider.
        /// </summary>
        public DataGridViewModel( DataGridDescriptor descriptor, ParameterDocumentUserRegistry registry, PagesViewModel pagesViewModel, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool allowPropertyEditingInColumns = true ) : base(descriptor, serviceProvider) {
            this.DataGridDescriptor = descriptor;
            this._registry = registry;
            this._pagesViewModel = pagesViewModel;
            this._pollingGroupProvider = pollingGroupProvider;
            this._userInteraction = userInteraction;
            // Dispose detaches every handler attached here. Each removal there uses a new delegate
            // for the same instance and method, and such delegates compare equal.
            this.DataGridDescriptor.PropertyChanged += new PropertyChangedEventHandler(this.DataGridDescriptor_PropertyChanged);
            this.DataGridDescriptor.ChildrenOrderChanged += new System.Action(this.DataGridDescriptor_ChildrenOrderChanged);
            // Deep copy, so grid edits stay on this view model until
            // ColumnsConfigurationPropertyChanged accepts them.
            this.m_columnsConfiguration = this.DataGridDescriptor.ColumnsConfiguration.DeepCopy();
            this.m_columnsConfiguration.PropertyChanged += new PropertyChangedEventHandler(this.ColumnsConfigurationPropertyChanged);
            this.CanSetDefaultColumnsConfiguration = true;
            // The rebuild is fire-and-forget and runs only to its first await before returning
            // here. The collection view, trend service and fields assigned further down are
            // therefore in place before it builds any row.
            if (this.DataGridDescriptor.Rows.Count > 0)
                this.SynchronizeRowDescriptorViewModelsAsync();
            // Creating the default view here means every binding to RowDescriptorViewModels shares
            // this one view and its grouping.
            this.InitializeRowDescriptorCollectionView();
            // The trend service is optional. Without it, the trend commands report unavailable and
            // the menu of existing charts stays empty.
            this.TrendService = this.GetService(typeof(ITrendService)) as ITrendService;
            if (this.TrendService != null) {
                this.TrendService.AvailableTrendChartsChanged += new System.Action(this.AvailableTrendChartsChanged);
                // Called once directly to fill ExistingTrendMenuItems with the charts that exist
                // before any change event is raised.
                this.AvailableTrendChartsChanged();
            }
            this._allowPropertyEditingInColumns = allowPropertyEditingInColumns;
            // The descriptor brackets bulk add/remove with these two events. They set and then
            // clear _isAddingRows, so one rebuild follows the whole operation.
            descriptor.AddingOrRemovingChildrenStarted += new System.Action(AddingOrRemovingRowsStarted);
            descriptor.AddingOrRemovingChildrenFinished += new System.Action(AddingOrRemovingRowsFinished);
            // May be null; IsGapApiAvailable and GoToGap both allow for that.
            this._gapApiService = serviceProvider.GetService(typeof(IGapApiService)) as IGapApiService;
        }

        /// <summary>
        /// Returns to the caller at the first await inside SortAsync, so a caller cannot wait for
        /// the reordering. Nothing happens unless a sortable group exists or the current order
        /// differs from the group order.
        /// </summary>
        public virtual async void Sort( DataGridRowsSortType sortType ) {
            if (CanSortRows)
                await this.SortAsync(sortType);
        }

        private async Task SortAsync( DataGridRowsSortType sortType ) {
            try {
                // Yields briefly so the calling event handler returns before the wait indicator
                // and the reordering start.
                await Task.Delay(10);
                // Each SetRowIndex call below may raise ChildrenOrderChanged. With this flag set,
                // those events are ignored and a single rebuild runs in the finally block.
                _isAddingRows = true;
                _userInteraction.Wait();
                List<DataGridRowDescriptor> rows = new List<DataGridRowDescriptor>();
                // A GroupName sort only collects rows group by group in the order of
                // DataGridDescriptor.Groups and keeps their relative order. The other sort types
                // order rows by a text key inside each group and may reverse them.
                if (sortType == DataGridRowsSortType.GroupName) {
                    rows = this.GetRowsSortedByGroupName();
                }
                else {
                    rows = this.GetSortedRows(sortType);
                }
                // Compares each row's current index in the descriptor with its index in the target
                // list and calls SetRowIndex only where they differ, so rows already in place are
                // left untouched.
                for (int currentIndex = 0; currentIndex < rows.Count; currentIndex++) {
                    DataGridRowDescriptor value = rows[currentIndex];
                    if (DataGridDescriptor.Rows.IndexOf(value) != rows.IndexOf(value)) {
                        DataGridDescriptor.SetRowIndex(value, currentIndex);
                    }
                }
            } finally {
                // Runs even when sorting throws. The flag is cleared before the rebuild, since the
                // rebuild returns at once while it is set, and the wait indicator started above is
                // ended.
                _isAddingRows = false;
                SynchronizeRowDescriptorViewModelsAsync();
                this._userInteraction.StopWaiting();
            }
        }

        protected void BeginSorting() {
        }
        protected void EndSorting() {
        }

        /// <summary>
        /// Builds the target order one group at a time, in the order of DataGridDescriptor.Groups,
        /// so rows never move between groups. Each group's rows come in ascending text order and
        /// are reversed unless GetSortDirection reports Ascending. The direction is decided once
        /// and applied to all groups alike.
        /// </summary>
        private List<DataGridRowDescriptor> GetSortedRows( DataGridRowsSortType sortType ) {
            var direction = GetSortDirection(sortType);
            List<DataGridRowDescriptor> sortedList = new List<DataGridRowDescriptor>();
            // sort rows within group
            foreach (LocalizedString group in DataGridDescriptor.Groups) {
                List<DataGridRowDescriptor> sortedGroupRows = GetSortedGroupRows(group, sortType);
                // Only a group with two or more rows can be reversed; a group with one row is
                // appended as that row.
                if (sortedGroupRows.Count > 1) {
                    if (direction == SortDirection.Ascending) {
                        foreach (DataGridRowDescriptor item in sortedGroupRows) {
                            sortedList.Add(item);
                        }
                    }
                    else {
                        sortedGroupRows.Reverse();
                        foreach (DataGridRowDescriptor item in sortedGroupRows) {
                            sortedList.Add(item);
                        }
                    }
                }
                else {
                    sortedList.Add(sortedGroupRows.FirstOrDefault());
                }
            }
            return sortedList;
        }

        /// <summary>
        /// Concatenates each group's rows in the order of DataGridDescriptor.Groups and keeps the
        /// current view model order inside a group. For example, rows [a1 in G2, b1 in G1, a2 in
        /// G2] with Groups [G1, G2] give [b1, a1, a2].
        /// </summary>
        private List<DataGridRowDescriptor> GetRowsSortedByGroupName() {
            List<DataGridRowDescriptor> sortedList = new List<DataGridRowDescriptor>();
            foreach (LocalizedString group in this.DataGridDescriptor.Groups) {
                foreach (var rowDescriptor in this.GetSortedGroupRows(group, DataGridRowsSortType.GroupName)) {
                    sortedList.Add(rowDescriptor);
                }
            }

            return sortedList;
        }

        /// <summary>
        /// True when the view models are not already laid out position for position as
        /// GetRowsSortedByGroupName would place them. With view model order [a1, b1, a2] and target
        /// [b1, a1, a2], it is true at index 0.
        /// </summary>
        private bool RequireGroupSorting {
            get {
                var rows = GetRowsSortedByGroupName();
                for (int i = 0; i < this.RowDescriptorViewModels.Count; i++) {
                    if (RowDescriptorViewModels[i].Descriptor != rows[i])
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Picks the direction for a sort by key. It is NotSet when there is no sortable group,
        /// Descending only when every sortable group is already in ascending order for this key,
        /// and Ascending otherwise. Repeated sorts by the same key therefore alternate: the first
        /// puts every group in ascending order, and the next finds them all ascending and reverses
        /// them.
        /// </summary>
        private SortDirection GetSortDirection( DataGridRowsSortType sortType ) {
            if (this.DataGridDescriptor.FirstOrDefaultSortableGroup == null) { 
                return SortDirection.NotSet; 
            }
             
            List<SortDirection> sortedGroupDirections = new List<SortDirection>();
            foreach (LocalizedString group in this.DataGridDescriptor.SortableGroups) {
                List<DataGridRowDescriptor> sortedGroup = GetSortedGroupRows(group, sortType);
                sortedGroupDirections.Add(GetGroupSortDirection(sortedGroup));
            }

            // With mixed results, for example one group already ascending and another not, the
            // outcome is Ascending, so every group ends up ascending together.
            if (sortedGroupDirections.All(d => d == SortDirection.Descending))
                return SortDirection.Descending;
            return SortDirection.Ascending;
        }
        
        /// <summary>
        /// Returns the direction the next sort should use. Each row's position within the
        /// descriptor's current rows of the same group name is compared with its position in the
        /// sorted list. Any mismatch gives Ascending, and an exact match gives Descending. For
        /// example, current [B, A] against sorted [A, B] puts A at 1 instead of 0, so Ascending. An
        /// empty list gives Descending.
        /// </summary>
        private SortDirection GetGroupSortDirection( List<DataGridRowDescriptor> rowDescriptorGroup ) {
            var groupName = rowDescriptorGroup.FirstOrDefault()?.GroupName;
            foreach (var row in rowDescriptorGroup) {
                // Position is measured only among rows of the same group, so the order of other
                // groups does not affect the result.
                if (DataGridDescriptor.Rows.Where(rd => rd.GroupName.Equals(groupName)).ToList().IndexOf(row) != rowDescriptorGroup.IndexOf(row)) {
                    return SortDirection.Ascending;
                }
            }

            return SortDirection.Descending;
        }

        /// <summary>
        /// Rows are read from the view models, so the result follows the order as of the last
        /// rebuild, not necessarily the descriptor's current order. Keys are compared as strings
        /// with the default comparer, so an identifier "Row10" sorts before "Row9". OrderBy is
        /// stable, so rows with equal keys keep their relative order. GroupName returns the group
        /// unchanged, and an unknown sort type gives an empty list.
        /// </summary>
        private List<DataGridRowDescriptor> GetSortedGroupRows( LocalizedString groupName, DataGridRowsSortType sortType ) {
            IEnumerable <DataGridRowDescriptor> group = this.RowDescriptorViewModels.Select(vm => vm.Descriptor as DataGridRowDescriptor).Where(rowDesc => rowDesc.GroupName.Equals(groupName));
            switch (sortType) {
                case DataGridRowsSortType.Identifier:
                    return group.OrderBy(rowDesc => rowDesc.Identifier.ToString()).ToList();
                case DataGridRowsSortType.Units:
                    return group.OrderBy(rowDesc => rowDesc.Units.ToString()).ToList();
                case DataGridRowsSortType.Description:
                    return group.OrderBy(rowDesc => rowDesc.Description.ToString()).ToList();
                case DataGridRowsSortType.ParameterName:
                    return group.OrderBy(rowDesc => rowDesc.ParameterName.ToString()).ToList();
                case DataGridRowsSortType.GroupName:
                    return group.ToList();
                default:
                    return new List<DataGridRowDescriptor>();
            }
        }


        /// <summary>
        /// Gets the descriptor viewed by this view model.
        /// </summary>
        public DataGridDescriptor DataGridDescriptor { get; private set; }

        /// <summary>
        /// Gets the underlying column configurations. Do not try to reassign this property. You may modify the contents of the model instead.
        /// </summary>
        public DataGridColumnsConfiguration ColumnsConfiguration { get { return m_columnsConfiguration; } private set { m_columnsConfiguration = value; this.SignalPropertyChanged(nameof(ColumnsConfiguration)); } }

        /// <summary>
        /// Gets the collection of <see cref="DataGridRowDescriptorViewModel"/> objects that correspond to the rows in the control.
        /// </summary>
        public virtual ObservableCollection<DataGridRowDescriptorViewModel> RowDescriptorViewModels { get { return _allRowDescriptorViewModels; } }

        /// <summary>
        /// Gets if trending is available.
        /// </summary>
        public bool IsTrendingAvailable { get {
                return true;
            } }

        /// <summary>
        /// Builds a new list on every read from an array snapshot of the collection, so later
        /// changes to the collection neither alter the result nor disturb the enumeration.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DataGridRowDescriptorViewModel> SelectedRowDescriptors {
            get {
                List<DataGridRowDescriptorViewModel> selectedRows = new List<DataGridRowDescriptorViewModel>();
                foreach (var rowViewModel in this.RowDescriptorViewModels.ToArray()) {
                    if (rowViewModel.IsSelected)
                        selectedRows.Add(rowViewModel);
                }
                return selectedRows;
            }
        }

        /// <summary>
        /// Default collection view over RowDescriptorViewModels, grouped by GroupName only when
        /// some row has a group.
        /// </summary>
        public ICollectionView RowDescriptorCollectionView { get; private set; }

        private bool HasGroups {
            // A group name counts only when it is non-null and its text is not empty.
            get { return RowDescriptorViewModels.Any(r => r.GroupName != null && r.GroupName.ToString() != string.Empty); }
        }

        private ITrendService TrendService { get; set; }

        /// <summary>
        /// False without a trend service or when no selected row has a configured parameter;
        /// otherwise the trend service decides for the selected parameters.
        /// </summary>
        public bool CanAddToTrend() {
            if (this.TrendService == null)
                return false;
            List<ToolParameterName> parameterNames = GetSelectedConnectedParameterNames();
            if (parameterNames.Count == 0)
                return false;
            return TrendService.CanAddToTrend(parameterNames);
        }

        public void AddToTrend() {
            if (TrendService == null)
                return;
            // Passes the plot infos of the same rows CanAddToTrend checks: selected and not
            // NotConfigured.
            TrendService.AddToTrend(GetSelectedConnectedPlotInfos());
        }

        /// <summary>
        /// Selected rows whose status is NotConfigured are left out, so they never reach trending
        /// or GAP navigation. Names follow the view model order.
        /// </summary>
        private List<ToolParameterName> GetSelectedConnectedParameterNames() {
            List<ToolParameterName> parameterNames = new List<ToolParameterName>();
            foreach (DataGridRowDescriptorViewModel rowViewModel in this.RowDescriptorViewModels) {
                if (rowViewModel.IsSelected && rowViewModel.Status != ParameterStatus.NotConfigured)
                    parameterNames.Add(new ToolParameterName(rowViewModel.DeviceName, rowViewModel.ParameterName));
            }
            return parameterNames;
        }

        private List<TrendServicePlotInfo> GetSelectedConnectedPlotInfos() {
            List<TrendServicePlotInfo> plotInfos = new List<TrendServicePlotInfo>();
            foreach (DataGridRowDescriptorViewModel rowViewModel in this.RowDescriptorViewModels) {
                if (rowViewModel.IsSelected && rowViewModel.Status != ParameterStatus.NotConfigured)
                    plotInfos.Add(rowViewModel.TrendServicePlotInfo);
            }
            return plotInfos;
        }

        public bool CanSetDefaultColumnsConfiguration { get; private set; }

        public override bool IsGapApiAvailable {
            get { return (this._gapApiService != null) && this._gapApiService.IsAvailable; }
        }

        public override bool CanGoToGap() {
            // Needs at least one selected, configured row in addition to an available service.
            if (GetSelectedConnectedParameterNames().Count == 0) {
                return false;
            }
            return IsGapApiAvailable;
        }

        public override void GoToGap() {
            List<ToolParameterName> parameterNames = GetSelectedConnectedParameterNames();
            if (parameterNames.Count == 0) {
                return;
            }
            
            // Only the first selected, configured parameter in view model order is used; any
            // further selection is ignored.
            this._gapApiService?.GoToField(parameterNames[0].ParameterName.EscapedName, this._userInteraction);
        }

        public void SetAsDefaultColumnsConfiguration() {
            // Stores a copy, so later edits to this grid's columns do not change the application
            // default.
            WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration = this.ColumnsConfiguration.DeepCopy();
        }

        public void RestoreDefaultColumnsConfiguration() {
            // Updates the existing configuration object rather than replacing it, so the
            // PropertyChanged subscription from the constructor stays attached. The default is
            // copied first, so the grid never shares the stored instance.
            this.ColumnsConfiguration.Update(WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration.DeepCopy());
        }

        /// <summary>
        /// Here it always reports NotSet and ignores assignments; derived classes may override both
        /// accessors.
        /// </summary>
        public virtual SortDirection SortDirection { get => SortDirection.NotSet; set { } }

        /// <summary>
        /// Fixed at GroupName here, with assignments ignored.
        /// </summary>
        public virtual DataGridRowsSortType SortType { get => DataGridRowsSortType.GroupName; set { } }

        public ObservableCollection<AddToExistingTrendMenuItemViewModel> ExistingTrendMenuItems { get; } = new ObservableCollection<AddToExistingTrendMenuItemViewModel>();

        /// <summary>
        /// Sorting is offered when at least one group is sortable or when rows are not yet laid out
        /// by group. In the second case RequireGroupSorting walks all rows on every read.
        /// </summary>
        private bool CanSortRows { get => this.DataGridDescriptor.FirstOrDefaultSortableGroup != null || RequireGroupSorting; }

        public System.Windows.Controls.DataTemplateSelector DataGridValueCellEditTemplateSelector { get; } = new DataGridValueCellEditTemplateSelector ();

        public System.Windows.Controls.DataTemplateSelector DataGridValueCellTemplateSelector { get; } = new DataGridValueCellTemplateSelector();

        /// <summary>
        /// Detaches each handler attached in the constructor, then disposes every row view model
        /// and drops the trend service.
        /// </summary>
        public override void Dispose() {
            base.Dispose();

            this.DataGridDescriptor.PropertyChanged -= new PropertyChangedEventHandler(this.DataGridDescriptor_PropertyChanged);
            this.DataGridDescriptor.ChildrenOrderChanged -= new System.Action(this.DataGridDescriptor_ChildrenOrderChanged);
            this.m_columnsConfiguration.PropertyChanged -= new PropertyChangedEventHandler(this.ColumnsConfigurationPropertyChanged);
            DataGridDescriptor.AddingOrRemovingChildrenStarted -= new System.Action(AddingOrRemovingRowsStarted);
            DataGridDescriptor.AddingOrRemovingChildrenFinished -= new System.Action(AddingOrRemovingRowsFinished);
            // Rows are taken from the front one at a time. Each is removed from the collection
            // before it is unhooked and disposed, so the collection never holds a disposed view
            // model.
            while (this._allRowDescriptorViewModels.Count > 0) {
                DataGridRowDescriptorViewModel rowDescriptorViewModel = this._allRowDescriptorViewModels[0];
                this._allRowDescriptorViewModels.Remove(rowDescriptorViewModel);
                (rowDescriptorViewModel as ComponentViewModelBase).PropertyChanged -= new PropertyChangedEventHandler(this.RowDescriptorViewModel_PropertyChanged);
                (rowDescriptorViewModel as ComponentViewModelBase).Dispose();
            }if (this.TrendService != null) {
                // Clearing the service afterwards makes CanAddToTrend and AddToTrend return early
                // if they are called after disposal.
                this.TrendService.AvailableTrendChartsChanged -= new System.Action(this.AvailableTrendChartsChanged);
                this.TrendService = (ITrendService) null;
            }
        }
        private void AddingOrRemovingRowsStarted() {
            // Suppresses rebuilds until the matching finished event arrives.
            _isAddingRows = true;
        }
        private void AddingOrRemovingRowsFinished() {
            _isAddingRows = false;
            // One rebuild covers every row added or removed during the bulk operation.
            this.SynchronizeRowDescriptorViewModelsAsync();
        }
        private void AvailableTrendChartsChanged() {
            // The menu is rebuilt from scratch each time, so charts that no longer exist are
            // dropped; a null chart list leaves it empty.
            this.ExistingTrendMenuItems.Clear();
            IEnumerable<string> availableTrendCharts = this.TrendService.GetAvailableTrendCharts();
            if (availableTrendCharts == null)
                return;
            // Each item gets GetSelectedConnectedPlotInfos as a delegate rather than a list, so
            // the selection can be read when the item calls it, not when the menu was built.
            foreach (string chartName in availableTrendCharts)
                this.ExistingTrendMenuItems.Add(new AddToExistingTrendMenuItemViewModel(this.TrendService, chartName, new System.Func<System.Collections.Generic.IEnumerable<TrendServicePlotInfo>>(this.GetSelectedConnectedPlotInfos)));
        }

        private void DataGridDescriptor_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
            // Only UpdatePriority is forwarded, to every current row view model; other descriptor
            // properties are ignored here.
            if (!e.PropertyName.Equals("UpdatePriority"))
                return;
            foreach (DataGridRowDescriptorViewModel rowViewModel in this.RowDescriptorViewModels)
                rowViewModel.UpdatePriorityChanged();
        }

        private void DataGridDescriptor_ChildrenOrderChanged() {
            // Moves raised during SortAsync or during bulk add/remove are ignored here, because
            // those paths rebuild once when they finish.
            if (_isAddingRows || IsDisposed)
                return;
            this.SynchronizeRowDescriptorViewModelsAsync();
        }

        /// <summary>
        /// Rebuilds RowDescriptorViewModels to match DataGridDescriptor.Rows in descriptor order.
        /// Existing view models are reused per descriptor, new rows get the view model type
        /// matching their descriptor, view models of rows that are gone are disposed, and the
        /// selection is carried over by descriptor. Every call that is not suppressed performs a
        /// full rebuild; calls are not merged.
        /// </summary>
        protected async void SynchronizeRowDescriptorViewModelsAsync() {
            if (_isAddingRows || IsDisposed)
                return;

            // The wait indicator starts before the pause and ends in finally, so it covers the
            // whole rebuild.
            _userInteraction.Wait();
            _buildingRowViewModels = true;
            try {
                // Control returns to the caller here. In the constructor this lets the remaining
                // fields and the collection view be set up before any row is built.
                await Task.Delay(200);
                List<DataGridRowDescriptorViewModel> viewModelsToAdd = new List<DataGridRowDescriptorViewModel>();
                List<DataGridRowDescriptorViewModel> arrayViewModelsToAdd = new List<DataGridRowDescriptorViewModel>();
                // Maps each current view model by its descriptor. Entries still left after the
                // loop below belong to rows that no longer exist. Descriptors must be unique among
                // view models, since Dictionary.Add throws on a duplicate key.
                Dictionary<DataGridRowDescriptor, DataGridRowDescriptorViewModel> removedRowDescriptorViewModels = new Dictionary<DataGridRowDescriptor, DataGridRowDescriptorViewModel>(_allRowDescriptorViewModels.Count);
                foreach (DataGridRowDescriptorViewModel rowDescriptorViewModel in _allRowDescriptorViewModels)
                    removedRowDescriptorViewModels.Add((DataGridRowDescriptor)rowDescriptorViewModel.Descriptor, rowDescriptorViewModel);

                // Removes the provider TypeDescriptor reports for each row before a fresh one is
                // registered in the loop below.
                foreach (DataGridRowDescriptor rowDescriptor in DataGridDescriptor.Rows)
                    TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(rowDescriptor), rowDescriptor);

                // Selection is remembered by descriptor because view models may be replaced, and
                // it is applied again after the rebuild.
                List<Node> selectedRowDescriptors = new List<Node>();
                foreach (DataGridRowDescriptorViewModel rowDescriptorViewModel in _allRowDescriptorViewModels) {
                    if (rowDescriptorViewModel.IsSelected)
                        selectedRowDescriptors.Add((Node)rowDescriptorViewModel.Descriptor);
                }

                // Clearing is safe here because the view models worth keeping are still held in
                // the dictionary.
                _allRowDescriptorViewModels.Clear();
                foreach (DataGridRowDescriptor rowDescriptor in DataGridDescriptor.Rows) {
                    // If the view model was disposed during the pause, no further rows are built;
                    // the steps after the loop still run.
                    if (IsDisposed)
                        break;
                    // A fresh provider is registered for every row, including rows whose view
                    // model is reused.
                    TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_pagesViewModel, ServiceProvider, 1), rowDescriptor);
                    DataGridRowDescriptorViewModel rowViewModel = null;
                    // A reused view model keeps its existing PropertyChanged subscription, so only
                    // newly created ones are subscribed below.
                    if (removedRowDescriptorViewModels.ContainsKey(rowDescriptor)) {
                        rowViewModel = removedRowDescriptorViewModels[rowDescriptor];
                        removedRowDescriptorViewModels.Remove(rowDescriptor);
                    }
                    else {
                        // Descriptor types are tried in this order and the first successful cast
                        // wins, with the generic DataGridRowDescriptorViewModel as the fallback.
                        // The second argument is the row's position in the new list. Some
                        // constructors take the polling-group provider before the visibility
                        // callback and others after it, so match each signature when adding a row
                        // type.
                        DataGridNumericRowDescriptor numericRowDescriptor = rowDescriptor as DataGridNumericRowDescriptor;
                        if (numericRowDescriptor != null) {
                            rowViewModel = new DataGridNumericRowDescriptorViewModel(numericRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                            rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                        }
                        else {
                            DataGridEnumerationRowDescriptor enumerationRowDescriptor = rowDescriptor as DataGridEnumerationRowDescriptor;
                            if (enumerationRowDescriptor != null) {
                                rowViewModel = new DataGridEnumerationRowDescriptorViewModel(enumerationRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                            }
                            else {
                                DataGridStringRowDescriptor stringRowDescriptor = rowDescriptor as DataGridStringRowDescriptor;
                                if (stringRowDescriptor != null) {
                                    rowViewModel = new DataGridStringRowDescriptorViewModel(stringRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                    rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                }
                                else {
                                    DataGridDateTimeRowDescriptor dateTimeRowDescriptor = rowDescriptor as DataGridDateTimeRowDescriptor;
                                    if (dateTimeRowDescriptor != null) {
                                        rowViewModel = new DataGridDateTimeRowDescriptorViewModel(dateTimeRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                        rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                    }
                                    else {
                                        DataGridTimespanRowDescriptor timestampDescriptor = rowDescriptor as DataGridTimespanRowDescriptor;
                                        if (timestampDescriptor != null) {
                                            rowViewModel = new DataGridTimespanRowDescriptorViewModel(timestampDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                            rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                        }
                                        else {
                                            DataGridArrayRowDescriptor arrayRowDescriptor = rowDescriptor as DataGridArrayRowDescriptor;
                                            if (arrayRowDescriptor != null) 
                                            {
                                                rowViewModel = new DataGridArrayRowDescriptorViewModel(arrayRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, _pollingGroupProvider, new System.Action(InvalidateRowsVisibilityRequested), ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                            }
                                            else {
                                                DataGridFunctionButtonRowDescriptor functionButtonRowDescriptor = rowDescriptor as DataGridFunctionButtonRowDescriptor;
                                                if (functionButtonRowDescriptor != null) {
                                                    rowViewModel = new DataGridFunctionButtonRowDescriptorViewModel(functionButtonRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, _pollingGroupProvider, new System.Action(InvalidateRowsVisibilityRequested), ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                    rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                }
                                                else {
                                                    DataGridMomentaryButtonRowDescriptor momentaryButtonRowDescriptor = rowDescriptor as DataGridMomentaryButtonRowDescriptor;
                                                    if (momentaryButtonRowDescriptor != null) {
                                                        rowViewModel = new DataGridMomentaryButtonRowDescriptorViewModel(momentaryButtonRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, _pollingGroupProvider, new System.Action(InvalidateRowsVisibilityRequested), ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                        rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                    }
                                                    else {
                                                        DataGridLookupTable2DRowDescriptor lookupTable2DRowDescriptor = rowDescriptor as DataGridLookupTable2DRowDescriptor;
                                                        if (lookupTable2DRowDescriptor != null) {
                                                            rowViewModel = new ToolKitCore.Tool.DataGridLookupTable2DRowDescriptorViewModel(lookupTable2DRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                            rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                        }
                                                        else {
                                                            DataGridLookupTable3DRowDescriptor lookupTable3DRowDescriptor = rowDescriptor as DataGridLookupTable3DRowDescriptor;
                                                            if (lookupTable3DRowDescriptor != null) {
                                                                rowViewModel = new ToolKitCore.Tool.DataGridLookupTable3DRowDescriptorViewModel(lookupTable3DRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new System.Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                                rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                            }
                                                            else {
                                                                DataGridLogicManagerRowDescriptor lmDescriptor = (rowDescriptor as DataGridLogicManagerRowDescriptor);
                                                                if (lmDescriptor != null) {
                                                                    rowViewModel = new ToolKitCore.Tool.DataGridLogicManagerRowDescriptorViewModel(lmDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                                    rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                                }
                                                                else {
                                                                    DataGridStructureRowDescriptor structureRowDescriptor = (rowDescriptor as DataGridStructureRowDescriptor);
                                                                    if (structureRowDescriptor != null) {
                                                                        rowViewModel = new ToolKitCore.Tool.DataGridStructureRowDescriptorViewModel(structureRowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, new Action(InvalidateRowsVisibilityRequested), _pollingGroupProvider, ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns);
                                                                        rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                                    }
                                                                    else {
                                                                        // Fallback for any other row type; it is the only
                                                                        // constructor here given an extra final argument.
                                                                        rowViewModel = new DataGridRowDescriptorViewModel(rowDescriptor, viewModelsToAdd.Count, DataGridDescriptor, _registry, _pollingGroupProvider, new Action(InvalidateRowsVisibilityRequested), ServiceProvider, _userInteraction, false, _allowPropertyEditingInColumns, true);
                                                                        rowViewModel.PropertyChanged += new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                                                                        arrayViewModelsToAdd.Add(rowViewModel);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reused and new view models both go into the new list, so its order matches
                    // DataGridDescriptor.Rows exactly.
                    viewModelsToAdd.Add(rowViewModel);
                }
                // The new view models are added in one call after the loop rather than one by one
                // inside it.
                _allRowDescriptorViewModels.AddRange(viewModelsToAdd); 

                foreach (Node rowDescrip in selectedRowDescriptors) {
                    if (IsDisposed)
                        break;
                    else {
                        // Matched by descriptor reference. A selected row that has been removed
                        // finds no view model and is skipped.
                        DataGridRowDescriptorViewModel selectedViewModel = _allRowDescriptorViewModels.FirstOrDefault(vm => vm.Descriptor == rowDescrip);
                        if (selectedViewModel != null) {
                            selectedViewModel.IsSelected = true;
                        }
                    }
                }

                selectedRowDescriptors.Clear();

                // Anything still in the dictionary matched no current row, so it is unhooked and
                // disposed.
                foreach (DataGridRowDescriptorViewModel removedVm in removedRowDescriptorViewModels.Values)
                {
                    ComponentViewModelBase vm = (ComponentViewModelBase)removedVm;
                    vm.PropertyChanged -= new PropertyChangedEventHandler(RowDescriptorViewModel_PropertyChanged);
                    vm.Dispose();
                }


                // Regrouping and refresh come last, once the collection is complete.
                RefreshRowDescriptorCollectionView();
            }
            finally {
                // The flag is cleared in finally, so a failed rebuild does not block visibility
                // invalidation afterwards. The wait is always ended; the update is signalled only
                // when the view model is not disposed.
                _buildingRowViewModels = false;
                _userInteraction.StopWaiting();
                if(!IsDisposed) {
                    this.RowDescriptorViewModelsUpdated();
                }
            }
        }

        /// <summary>
        /// Extension point for derived classes. It is called after each rebuild that ends while the
        /// view model is not disposed, including a rebuild that threw.
        /// </summary>
        protected virtual void RowDescriptorViewModelsUpdated() { }

        /// <summary>
        /// Given to each row view model as its visibility callback. Requests made while a rebuild
        /// is creating rows are dropped, not replayed.
        /// </summary>
        private void InvalidateRowsVisibilityRequested() {
            if(_buildingRowViewModels) {
                return;
            }
            InvalidateRowsVisibility?.Invoke();
        }

        private void InitializeRowDescriptorCollectionView() {

            // GetDefaultView returns the same view for the same collection, so bindings and this
            // property share one view.
            RowDescriptorCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(RowDescriptorViewModels);
            AssignCollectionViewGroupDescriptions();
        }

        private void RefreshRowDescriptorCollectionView() {
            // Does nothing before the view exists.
            if (RowDescriptorCollectionView != null) {
                AssignCollectionViewGroupDescriptions();
                ((IEditableCollectionView)RowDescriptorCollectionView).CancelEdit();
                // Any pending edit is cancelled first, because a collection view refuses Refresh
                // during an edit transaction.
                RowDescriptorCollectionView.Refresh();
            }
        }

        /// <summary>
        /// Replaces the grouping each time: grouped by GroupName when any row has a non-empty
        /// group, flat otherwise. A pending edit is cancelled before the group descriptions change.
        /// </summary>
        private void AssignCollectionViewGroupDescriptions() {
            ((IEditableCollectionView)RowDescriptorCollectionView).CancelEdit();
            RowDescriptorCollectionView.GroupDescriptions.Clear();
            if (HasGroups)
                RowDescriptorCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DataGridRowDescriptorViewModel.GroupName)));
        }

        /// <summary>
        /// An IsSelected change raises SelectedRowsChanged, and a GroupName change regroups the
        /// rows; other properties are ignored. When sorting is possible, Sort returns at its first
        /// await, so the refresh below runs before rows are moved and the rebuild at the end of the
        /// sort refreshes the view again.
        /// </summary>
        private void RowDescriptorViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
            if (e.PropertyName.Equals(nameof (DataGridRowDescriptorViewModel.IsSelected))) {
                this.SelectedRowsChanged?.Invoke();
            }
            else {
                if (!e.PropertyName.Equals(nameof(DataGridRowDescriptorViewModel.GroupName)))
                    return;
                this.Sort(DataGridRowsSortType.GroupName);
                this.RefreshRowDescriptorCollectionView();
            }
        }

        /// <summary>
        /// An invalid configuration stays local to the grid. Only a valid one is copied to the
        /// descriptor, and as a copy, so later edits here reach the descriptor only with the next
        /// valid change.
        /// </summary>
        private void ColumnsConfigurationPropertyChanged( object sender, PropertyChangedEventArgs e ) {
            if (!this.ColumnsConfiguration.IsValid)
                return;
            this.DataGridDescriptor.ColumnsConfiguration = this.ColumnsConfiguration.DeepCopy();
        }

        /// <summary>
        /// Raised for every row view model whose IsSelected changes, so selecting several rows
        /// raises it several times.
        /// </summary>
        public event System.Action SelectedRowsChanged;
    }
}
