/*
 * Lets the user fill a quick-tool page with parameters taken from the side-panel parameter tree.
 * Parameters arrive in one of two ways: dragged and dropped through the IDropTarget methods, or
 * sent by the side tab's AddParametersRequested event. Either way they are keyed by device and
 * parameter name and passed to AddDescriptors. An empty page first gets one top-level control
 * chosen by parameter type: a data grid, a lookup table with its chart, an event status control or
 * a logic manager control. When the page's first child is a data grid or a trend chart, later
 * parameters become rows or plots, added asynchronously while a wait indicator shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;
using Obtanix.ToolKitWpf.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// Both a page view model and a drag-and-drop target. The drop checks in DragOver mirror the
    /// CanParent checks that AddDescriptors repeats with user messages.
    /// </summary>
    public class QuickToolPageViewModel : OnlinePageViewModel, IDropTarget
    {
        /// <summary>
        /// Source of the parameter tree and of the AddParametersRequested event; the handler is
        /// detached again in Dispose.
        /// </summary>
        private readonly SideTabViewModel _sideTabViewModel;
        /// <summary>
        /// Resolved once at construction; its ToolDocument.IsQuickTool flag gates both drag-over
        /// and side-tab requests.
        /// </summary>
        private readonly IToolDocumentProvider _toolDocumentProvider;

        public QuickToolPageViewModel(ToolKit.Navigation.PagesViewModel pagesViewModel, SideTabViewModel sideTabViewModel, IServiceProvider serviceProvider, IUserInteraction userInteraction) : base(pagesViewModel, serviceProvider, userInteraction)
        {
            _sideTabViewModel = sideTabViewModel;
            // The cast assumes the service provider returns an IToolDocumentProvider for this
            // type.
            _toolDocumentProvider = (IToolDocumentProvider)serviceProvider.GetService(typeof(IToolDocumentProvider));
            _sideTabViewModel.AddParametersRequested += SideTabViewModel_AddParametersRequested;
            CurrentPageChanged += PageLoaded;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Both subscriptions made in the constructor are removed here, so the side tab and
            // page events stop calling into a disposed view model.
            _sideTabViewModel.AddParametersRequested -= SideTabViewModel_AddParametersRequested;
            CurrentPageChanged -= PageLoaded;
        }

        /// <summary>
        /// Read through the side tab on each access, so DeviceName and DescriptorProvider reflect
        /// the tree's current state.
        /// </summary>
        private SidePanelParameterTreeViewModel ParameterTreeViewModel => _sideTabViewModel.ParameterTreeViewModel;

        #region IDropTarget

        /// <summary>
        /// Computed on demand and raises no notification by itself; AddToPage and PageLoaded signal
        /// its change.
        /// </summary>
        public bool IsPageEmpty => CurrentPage.Children.Count == 0;

        public void DragEnter(IDropInfo dropInfo) { }

        /// <summary>
        /// Accepts a drag only from the parameter tree, with at least one parameter selected, onto
        /// a quick-tool document. The page must be empty or start with a data grid or trend chart
        /// that can parent the whole selection. Any other case falls through to NotHandled.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (_toolDocumentProvider.ToolDocument.IsQuickTool)
            {
                if (dropInfo.Data is SearchableParameterTreeViewModel treeViewModel && treeViewModel.SelectedParameterDescriptors.Count() > 0)
                {
                    // An empty page is accepted here because AddToPage will create the first
                    // control on drop; only the first child is inspected for an existing
                    // container.
                    if (CurrentPage.Children.Count == 0 || CurrentPage.Children[0] is DataGridDescriptor || CurrentPage.Children[0] is TrendChartDescriptor)
                    {
                        if (CurrentPage.Children.Count > 0)
                        {
                            // The selection is converted to name-keyed descriptors so the grid can
                            // judge the same dictionary that Drop would add.
                            if (CurrentPage.Children[0] is DataGridDescriptor dataGridDescriptor && !dataGridDescriptor.CanParent(GetParameterDescriptors(treeViewModel.SelectedParameterDescriptors)))
                            {
                                dropInfo.NotHandled = true;
                                return;
                            }
                        }
                        if (CurrentPage.Children.Count > 0)
                        {
                            // Same test for a trend chart. A page starting with a data grid skips
                            // this block, because the type pattern fails.
                            if (CurrentPage.Children[0] is TrendChartDescriptor trendChartDescriptor && !trendChartDescriptor.CanParent(GetParameterDescriptors(treeViewModel.SelectedParameterDescriptors)))
                            {
                                dropInfo.NotHandled = true;
                                return;
                            }
                        }
                        // Highlight adorner and Copy effect signal that the parameters are copied
                        // onto the page, not moved out of the tree.
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                        dropInfo.Effects = DragDropEffects.Copy;
                        return;
                    }
                }
            }
            // Reached for a non-quick-tool document, foreign drag data, an empty selection, or a
            // first child that is not a grid or chart; leaves the event unhandled by this target.
            dropInfo.NotHandled = true;
        }

        /// <summary>
        /// Does not repeat the DragOver checks; AddDescriptors performs its own CanParent tests and
        /// tells the user when they fail.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is SearchableParameterTreeViewModel treeViewModel)
            {
                AddDescriptors(GetParameterDescriptors(treeViewModel.SelectedParameterDescriptors));
            }
        }

        public void DragLeave(IDropInfo dropInfo) { }
        public void DropHint(IDropHintInfo dropHintInfo) { }

        #endregion IDropTarget

        #region Control Building

        /// <summary>
        /// On an empty page, AddToPage first creates a top-level control from the selection. If
        /// that control is a data grid, the same selection then falls through below and becomes its
        /// rows. If nothing could be built, or the first child is another control type, nothing
        /// more happens. Wait() is paired with StopWaiting in the finally blocks of the async
        /// adders.
        /// </summary>
        public void AddDescriptors(IDictionary<ToolParameterName, IParameterDescriptor> paramDescriptors)
        {
            if (CurrentPage.Children.Count == 0)
            {
                AddToPage(CurrentPage, paramDescriptors);
            }

            // AddToPage adds nothing for an empty dictionary or for parameter types
            // BuildControlDescriptor does not handle, so the page can still be empty here.
            if (CurrentPage.Children.Count() == 0)
            {
                return;
            }

            if (CurrentPage.Children[0] is DataGridDescriptor dataGridDescriptor)
            {
                if (!dataGridDescriptor.CanParent(paramDescriptors))
                {
                    UserInteraction.InformUser("Error Adding Row", "One or more parameters is incompatible with the data grid or has already ben added.\n\nChange the selected parameters and try again.");
                    return;
                }

                UserInteraction.Wait();
                // Not awaited; returns to the caller at the first await, and the rows are added
                // later on the same context.
                AddRowsAsync(paramDescriptors, dataGridDescriptor);
            }
            else if (CurrentPage.Children[0] is TrendChartDescriptor trendChartDescriptor)
            {
                if (!trendChartDescriptor.CanParent(paramDescriptors))
                {
                    UserInteraction.InformUser("Error Adding Plot", "One or more parameters is incompatible with the trend chart or has already ben added.\n\nChange the selected parameters and try again.");
                    return;
                }

                UserInteraction.Wait();
                AddPlotsAsync(paramDescriptors, trendChartDescriptor);
            }
        }


        /// <summary>
        /// A data grid wins as soon as any single selected parameter can be a grid row; otherwise
        /// only the first entry decides the control type.
        /// </summary>
        private void AddToPage(Page page, IDictionary<ToolParameterName, IParameterDescriptor> paramDescriptors)
        {
            if (paramDescriptors.Count == 0)
            {
                return;
            }

            IControlDescriptor controlDescriptor;

            if (paramDescriptors.Any(kvp => DataGridDescriptor.CanParent(kvp.Value)))
            {
                // The grid gets a deep copy of the configured columns rather than the provider's
                // own configuration object.
                controlDescriptor = new DataGridDescriptor(((IColumnsConfigurationProvider)ServiceProvider.GetService(typeof(IColumnsConfigurationProvider))).DataGridColumnsConfiguration.DeepCopy())
                {
                    Size = new SerializableSize(Double.NaN, Double.NaN),
                    Location = new SerializablePoint(Double.NaN, Double.NaN)
                };
            }
            else
            {
                controlDescriptor = BuildControlDescriptor(paramDescriptors);
            }

            // Null means the first parameter's type has no quick-tool control, so the page stays
            // empty and IsPageEmpty is not signalled.
            if (controlDescriptor != null)
            {
                page.AddChild(controlDescriptor);
                SignalPropertyChanged(nameof(IsPageEmpty));
            }
        }

        /// <summary>
        /// Only the first dictionary entry is used; any others are ignored. For example, a lookup
        /// table followed by an event status parameter yields just the lookup table control.
        /// </summary>
        private IControlDescriptor BuildControlDescriptor(IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors)
        {
            ToolParameterName parameterName = parameterDescriptors.Keys.ElementAt(0);
            IParameterDescriptor parameterDescriptor = parameterDescriptors[parameterName];

            // Create LookupTable
            if (parameterDescriptor is LookupTableDescriptor lookupTable)
            {
                // One index array gives a 2D table. Any other count takes the 3D path, which reads
                // IndexArrayDescriptors[0] and [1] and so needs at least two.
                if (lookupTable.IndexCount == 1)
                {
                    return Build2DLookupTable(parameterName, lookupTable);
                }
                else
                {
                    return Build3DLookupTable(parameterName, lookupTable);
                }
            }

            if (parameterDescriptor is EventStatusDescriptor eventDescriptor)
            {
                EventStatusControlDescriptor eventStatusControl = new EventStatusControlDescriptor(parameterName, eventDescriptor) { Size = new SerializableSize(Double.NaN, Double.NaN), Location = new SerializablePoint(Double.NaN, Double.NaN) };

                // Each help descriptor of the event control is switched to UseSidDescription, as
                // the lookup table builders do for their help information.
                foreach (EventHelpInformationDescriptor helpDescriptor in eventStatusControl.EventHelpDescriptors)
                {
                    helpDescriptor.UseSidDescription = true;
                }
                return eventStatusControl;
            }

            if (parameterDescriptor is LogicManagerDescriptor logicManagerDescriptor)
            {
                // The parameter's default identifier becomes the control's display name.
                LocalizedString displayName = WpfApplicationProperties.Singleton.DefaultParameterIdentifier(parameterName);
                return new LogicManagerControlDescriptor(displayName, parameterName, logicManagerDescriptor) { Size = new SerializableSize(Double.NaN, Double.NaN), Location = new SerializablePoint(Double.NaN, Double.NaN) };
            }

            return null;
        }

        /// <summary>
        /// Index and output aliases are built from the table's device plus each array's own name,
        /// and shared by the table and the chart. With range indexing only the table is returned
        /// and the chart built here is dropped.
        /// </summary>
        private IControlDescriptor Build2DLookupTable(ToolParameterName toolParameterName, LookupTableDescriptor lookupTable)
        {
            LocalizedString indexParameterAlias = WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(toolParameterName.DeviceName, lookupTable.IndexArrayDescriptors[0].Name));
            LocalizedString outputParameterAlias = WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(toolParameterName.DeviceName, lookupTable.OutputArrayDescriptor.Name));

            LookupTable2DDescriptor lookupTable2DDescriptor = new LookupTable2DDescriptor(indexParameterAlias, outputParameterAlias, toolParameterName, lookupTable)
            {
                IndexNumberFormat = ArrayNode.GetDefaultNumberFormat(lookupTable.IndexArrayDescriptors[0].DataTypeDescriptor),
                OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(lookupTable.OutputArrayDescriptor.DataTypeDescriptor),
                Size = new SerializableSize(Double.NaN, Double.NaN),
                Location = new SerializablePoint(Double.NaN, Double.NaN)
            };
            lookupTable2DDescriptor.IndexHelpInformation.UseSidDescription = true;
            lookupTable2DDescriptor.OutputHelpInformation.UseSidDescription = true;

            LookupTable2DChartDescriptor lookupTable2DChartDescriptor = new LookupTable2DChartDescriptor(new LocalizedString(indexParameterAlias), new LocalizedString(outputParameterAlias), toolParameterName, lookupTable);
            lookupTable2DChartDescriptor.IndexHelpInformation.UseSidDescription = true;
            lookupTable2DChartDescriptor.OutputHelpInformation.UseSidDescription = true;

            if (lookupTable.IsRangeIndexing)
            {
                return lookupTable2DDescriptor;
            }

            // One row, three columns: table, a 3-unit-wide splitter, then the chart. Column 2 and
            // the row take proportional size 1.
            GridLayoutDescriptor gridLayoutDescriptor = new GridLayoutDescriptor(1, 3);
            gridLayoutDescriptor.Rows[0].Height = new GridCellSize(1, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.Columns[2].Width = new GridCellSize(1, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.AddChild(lookupTable2DDescriptor, 0, 0);
            gridLayoutDescriptor.AddChild(new GridSplitterDescriptor(new SerializableSize(3, Double.NaN)), 0, 1);
            gridLayoutDescriptor.AddChild(lookupTable2DChartDescriptor, 0, 2);

            // Links the table and chart so a parameter name change on one is carried to the other.
            gridLayoutDescriptor.AddParameterNameSynchronization(new List<IParameterNameSynchronizer>() { lookupTable2DDescriptor, lookupTable2DChartDescriptor });


            return gridLayoutDescriptor;
        }

        /// <summary>
        /// Builds a 3D table and its chart with vertical, horizontal and output aliases. Vertical
        /// uses index array 0 and horizontal uses index array 1. With range indexing only the table
        /// is returned; otherwise both go into a split grid layout.
        /// </summary>
        private IControlDescriptor Build3DLookupTable(ToolParameterName toolParameterName, LookupTableDescriptor lookupTable)
        {
            LocalizedString verticalIndexParameterAlias = WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(toolParameterName.DeviceName, lookupTable.IndexArrayDescriptors[0].Name));
            LocalizedString horizontalIndexParameterAlias = WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(toolParameterName.DeviceName, lookupTable.IndexArrayDescriptors[1].Name));
            // The output alias takes its device name from the side-panel tree rather than from
            // toolParameterName.
            LocalizedString outputParameterAlias = WpfApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(ParameterTreeViewModel.DeviceName, lookupTable.OutputArrayDescriptor.Name));

            LookupTable3DDescriptor lookupTable3DDescriptor = new LookupTable3DDescriptor(verticalIndexParameterAlias, horizontalIndexParameterAlias, outputParameterAlias, toolParameterName, lookupTable)
            {
                VerticalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(lookupTable.IndexArrayDescriptors[0].DataTypeDescriptor),
                HorizontalIndexNumberFormat = ArrayNode.GetDefaultNumberFormat(lookupTable.IndexArrayDescriptors[1].DataTypeDescriptor),
                OutputNumberFormat = ArrayNode.GetDefaultNumberFormat(lookupTable.OutputArrayDescriptor.DataTypeDescriptor),
                Size = new SerializableSize(Double.NaN, Double.NaN),
                Location = new SerializablePoint(Double.NaN, Double.NaN)
            };
            lookupTable3DDescriptor.HorizontalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DDescriptor.VerticalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DDescriptor.OutputHelpInformation.UseSidDescription = true;
            LookupTable3DChartDescriptor lookupTable3DChartDescriptor = new LookupTable3DChartDescriptor(new LocalizedString(verticalIndexParameterAlias), new LocalizedString(horizontalIndexParameterAlias), new LocalizedString(outputParameterAlias), toolParameterName, lookupTable);
            lookupTable3DChartDescriptor.HorizontalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DChartDescriptor.VerticalIndexHelpInformation.UseSidDescription = true;
            lookupTable3DChartDescriptor.OutputHelpInformation.UseSidDescription = true;

            if (lookupTable.IsRangeIndexing)
            {
                return lookupTable3DDescriptor;
            }

            GridLayoutDescriptor gridLayoutDescriptor;

            // Tall, narrow tables go side by side with the chart, and everything else is stacked.
            // For example, 30 rows by 8 columns goes horizontal, while 30 by 12 or 20 by 5 goes
            // vertical.
            if (lookupTable3DDescriptor.Rows >= 25 && lookupTable3DDescriptor.Columns < 10)
            {
                gridLayoutDescriptor = CreateHorizontalLayout(lookupTable3DDescriptor, lookupTable3DChartDescriptor);
            }
            else
            {
                gridLayoutDescriptor = CreateVerticalLayout(lookupTable3DDescriptor, lookupTable3DChartDescriptor);
            }

            gridLayoutDescriptor.AddParameterNameSynchronization(new List<IParameterNameSynchronizer>() { lookupTable3DDescriptor, lookupTable3DChartDescriptor });

            return gridLayoutDescriptor;
        }

        /// <summary>
        /// Switches the first grid layout on the current page between stacked and side-by-side. It
        /// removes the layout, pulls out its 3D table and chart, and adds a new layout in the other
        /// orientation. First throws if either descriptor is missing; the finally block still ends
        /// the wait.
        /// </summary>
        public void FlipGridLayout()
        {
            UserInteraction.Wait();

            try
            {
                GridLayoutDescriptor gridLayoutDescriptor = (GridLayoutDescriptor)PagesViewModel.CurrentPage.Children.FirstOrDefault(child => child is GridLayoutDescriptor);
                PagesViewModel.CurrentPage.RemoveChild(gridLayoutDescriptor);

                LookupTable3DDescriptor lut3DDescriptor = gridLayoutDescriptor.Children.First(child => child is LookupTable3DDescriptor) as LookupTable3DDescriptor;
                LookupTable3DChartDescriptor lut3DChartDescriptor = gridLayoutDescriptor.Children.First(child => child is LookupTable3DChartDescriptor) as LookupTable3DChartDescriptor;

                // A vertical layout has three rows and a horizontal one has one, so more than one
                // row means it is currently stacked and becomes side by side.
                if (gridLayoutDescriptor.Rows.Count > 1)
                {
                    PagesViewModel.CurrentPage.AddChild(CreateHorizontalLayout(lut3DDescriptor, lut3DChartDescriptor));
                }
                else
                {
                    PagesViewModel.CurrentPage.AddChild(CreateVerticalLayout(lut3DDescriptor, lut3DChartDescriptor));
                }
            }
            finally
            {
                UserInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// One row with table and chart at 0.5 proportional width each, around a splitter 3 units
        /// wide in column 1, so the two halves start equal.
        /// </summary>
        public GridLayoutDescriptor CreateHorizontalLayout(ILayoutPropertyProvider lookupTableDescr, ILayoutPropertyProvider lookupTableChartDescr)
        {
            GridLayoutDescriptor gridLayoutDescriptor = new GridLayoutDescriptor(1, 3);
            gridLayoutDescriptor.Columns[0].Width = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.Columns[2].Width = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.Rows[0].Height = new GridCellSize(1, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.AddChild(lookupTableDescr, 0, 0);
            gridLayoutDescriptor.AddChild(new GridSplitterDescriptor(new SerializableSize(3, Double.NaN)), 0, 1);
            gridLayoutDescriptor.AddChild(lookupTableChartDescr, 0, 2);
            return gridLayoutDescriptor;
        }

        /// <summary>
        /// Vertical counterpart: rows 0 and 2 hold table and chart at 0.5 proportional height each,
        /// with a 3-unit-high splitter in row 1.
        /// </summary>
        public GridLayoutDescriptor CreateVerticalLayout(ILayoutPropertyProvider lookupTableDescr, ILayoutPropertyProvider lookupTableChartDescr)
        {
            GridLayoutDescriptor gridLayoutDescriptor = new GridLayoutDescriptor(3, 1);
            gridLayoutDescriptor.Rows[0].Height = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.Rows[2].Height = new GridCellSize(0.5, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.Columns[0].Width = new GridCellSize(1, GridCellSize.GridLengthUnit.Proportional);
            gridLayoutDescriptor.AddChild(lookupTableDescr, 0, 0);
            gridLayoutDescriptor.AddChild(new GridSplitterDescriptor(new SerializableSize(Double.NaN, 3)), 1, 0);
            gridLayoutDescriptor.AddChild(lookupTableChartDescr, 2, 0);
            return gridLayoutDescriptor;
        }

        /// <summary>
        /// The delay hands control back before any row is built, so AddDescriptors returns first.
        /// Begin/End bracket the whole batch of AddChild calls, and the finally block ends the
        /// batch and the wait even if a row fails.
        /// </summary>
        private async void AddRowsAsync(IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, DataGridDescriptor dataGridDescriptor)
        {
            try
            {
                await Task.Delay(100);
                dataGridDescriptor.BeginAddingOrRemovingChildren();

                foreach (KeyValuePair<ToolParameterName, IParameterDescriptor> paramKvp in parameterDescriptors)
                {
                    // The factory returns null for parameters it cannot turn into a row; those are
                    // skipped, not reported.
                    DataGridRowDescriptor dataGridRowDescriptor = DataGridRowDescriptorFactory.BuildDataGridRowDescriptor(paramKvp.Key, paramKvp.Value, ParameterTreeViewModel.DescriptorProvider,
                        WpfApplicationProperties.Singleton.DefaultParameterIdentifier(paramKvp.Key).ToString(), ArrayNode.GetDefaultNumberFormat, WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration);
                    
                    if (dataGridRowDescriptor != null)
                    {
                        dataGridDescriptor.AddChild(dataGridRowDescriptor);
                    }
                }
            }
            finally
            {
                dataGridDescriptor.EndAddingOrRemovingChildren();
                UserInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Adds one plot per selected parameter after the same short delay. Parameters already
        /// plotted under the same ToolParameterName, and values that are not ParameterDescriptor,
        /// are skipped silently. The license limit is checked before each plot and stops the loop.
        /// </summary>
        public async void AddPlotsAsync(IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, TrendChartDescriptor trendChartDescriptor)
        {
            try
            {
                await Task.Delay(100);
                foreach (KeyValuePair<ToolParameterName, IParameterDescriptor> paramKvp in parameterDescriptors)
                {
                    // With a Basic license and a chart already holding 2 plots, selecting 3
                    // parameters adds the first, then stops at the second when the count reaches
                    // 3.
                    if (!CanAddPlot(trendChartDescriptor))
                    {
                        UserInteraction.StopWaiting();
                        break;
                    }
                    if (trendChartDescriptor.Plots.FirstOrDefault(existingPlot => existingPlot.ToolParameterName.Equals(paramKvp.Key)) == null)
                    {
                        if (paramKvp.Value is ParameterDescriptor paramDescr)
                        {
                            // Each plot needs a value log registered in the chart's data log, with
                            // the parameter's default identifier and its localized enumeration.
                            ParameterValueLog parameterValueLog = trendChartDescriptor.DataLog.AddParameterValueLog(WpfApplicationProperties.Singleton.DefaultParameterIdentifier(paramKvp.Key), paramKvp.Key, paramDescr, trendChartDescriptor.GetLocalizedEnumeration(paramKvp.Key, paramDescr, ParameterTreeViewModel.DescriptorProvider));
                            // The plot takes the chart's next color, its earliest start time, the
                            // data type's default number format and the application-wide plot
                            // defaults.
                            Plot plot = new Plot(trendChartDescriptor.GetNextColor(), parameterValueLog, trendChartDescriptor.EarliestOriginalStartTime, NumericNode.GetDefaultNumberFormat(paramDescr.DataTypeDescriptor),
                                WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault, WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault, WpfApplicationProperties.Singleton.DefaultPlotScalePosition);
                            try
                            {
                                trendChartDescriptor.AddPlot(plot);
                            }
                            catch (Exception e)
                            {
                                // A failing AddPlot is reported with the exception message, and
                                // the plot is removed so the loop can continue with the next
                                // parameter.
                                UserInteraction.InformUser("Error Adding Plot", $"{e.Message}");
                                trendChartDescriptor.RemovePlot(plot);
                            }

                        }
                    }
                }
            }
            finally
            {
                UserInteraction.StopWaiting();
            }
        }

        /// <summary>
        /// Without the advanced license, a chart may hold at most 3 plots; reaching that count
        /// informs the user and refuses more.
        /// </summary>
        private bool CanAddPlot(TrendChartDescriptor trendChartDescriptor)
        {
            if (!LicenseProvider.IsAdvancedLicenseAuthorized && trendChartDescriptor.Plots.Count >= 3)
            {
                UserInteraction.InformUser("Error Adding Plot", $"Only {3} plots are allowed on a chart with the Basic license.  See the help for more information on licenses.");
                return false;
            }
            return true;
        }

        #endregion Control Building

        #region Properties

        /// <summary>
        /// Resolved from the service provider on every access rather than cached.
        /// </summary>
        private ILicenseProvider LicenseProvider => (ILicenseProvider)ServiceProvider.GetService(typeof(ILicenseProvider));

        #endregion
        #region Helper Methods

        /// <summary>
        /// Keys each descriptor by the tree's current device name plus the descriptor name.
        /// Dictionary.Add throws ArgumentException if two selected descriptors share a name.
        /// </summary>
        private IDictionary<ToolParameterName, IParameterDescriptor> GetParameterDescriptors(ICollection<IParameterDescriptor> paramDescriptors)
        {
            Dictionary<ToolParameterName, IParameterDescriptor> dictionary = new Dictionary<ToolParameterName, IParameterDescriptor>();
            foreach (IParameterDescriptor paramDescriptor in paramDescriptors)
            {
                dictionary.Add(new ToolParameterName(ParameterTreeViewModel.DeviceName, paramDescriptor.Name), paramDescriptor);
            }

            return dictionary;
        }

        #endregion Helper Methods
        #region Event Handlers

        /// <summary>
        /// Same quick-tool gate as DragOver. Here the selection arrives already keyed, so no
        /// conversion is needed.
        /// </summary>
        private void SideTabViewModel_AddParametersRequested(IDictionary<ToolParameterName, IParameterDescriptor> selectedParams)
        {
            if (!_toolDocumentProvider.ToolDocument.IsQuickTool)
            {
                return;
            }

            AddDescriptors(selectedParams);
        }

        /// <summary>
        /// IsPageEmpty is computed from CurrentPage, so a page change must announce that it may
        /// have changed.
        /// </summary>
        private void PageLoaded(Page page)
        {
            SignalPropertyChanged(nameof(IsPageEmpty));
        }

        #endregion Event Handlers

    }
}
