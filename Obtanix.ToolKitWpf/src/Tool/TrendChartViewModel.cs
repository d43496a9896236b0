using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.Export;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.ViewModels.Chart;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// View model for the tool trend chart.
    /// </summary>
    public class TrendChartViewModel : ComponentViewModelBase, IDisposable
    {
        public enum TrendType
        {
            /// <summary>
            /// Trend chart that resides in Navigation Map.
            /// </summary>
            Embedded,
            /// <summary>
            /// Trend chart that has been torn off of the navigation map or opened from
            /// a Quick Trend.
            /// </summary>
            TearOff,
            /// <summary>
            /// A trend chart that was opened from the Trend on the Fly window.
            /// </summary>
            OnTheFly,
            /// <summary>
            /// Trend chart is in the data logging window.
            /// </summary>
            DataLog,
            /// <summary>
            /// Trend chart is a quick trend
            /// </summary>
            QuickTrend
        }

        public class DefaultsTrendChartConfiguration : TrendChartConfiguration
        {
            public DefaultsTrendChartConfiguration(string configurationName, bool isTrendOnTheFlyConfiguration,
                TrendChartDescriptor trendChartDescriptor) : base(configurationName, isTrendOnTheFlyConfiguration,
                trendChartDescriptor)
            {
            }

            public override string ToString()
            {
                // Need to exclude object name for the combobox 'selected' item in 'UI Mode'.
                return null;
            }
        }

        private const string DataLoggingResourceKey = "DataLoggingXAML";
        private const string DataLoggingErrorResourceKey = "DataLoggingErrorXAML";
        private const string TrendingStartResourceKey = "TrendingStartXAML";
        private const string TrendingStopResourceKey = "TrendingStopXAML";
        private const string TrendingPauseResourceKey = "TrendingPauseXAML";
        private const string TrendingLiveResourceKey = "TrendingLiveXAML";
        
        private readonly IUserInteraction _userInteraction;
        private readonly TrendType _trendType;
        private readonly TrendChartConfigurations _trendChartConfigurations;
        private readonly TrendChartDescriptor _originalDescriptor;
        private readonly PagesViewModel _pagesViewModel;
        private DataLogBase _dataLog;
        private bool _isSettingDataLoggingState;
        private bool _isDataLogging;
        private TrendChartConfiguration _currentTrendConfig;
        private TrendChartConfiguration _defaultConfiguration;
        private bool _configurationIsDirty;
        private bool _removingOrSettingDescriptor;
        private bool _isDesigning;
        private string _newConfigName;
        private readonly CursorTextProvider _cursorTextProvider;
        private string _dataLoggingImageResourceKey = DataLoggingResourceKey;
        private bool _showingProperties;

        /// <summary>
        /// Constructs a TrendChartViewModel based on a given descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor represented by this view model</param>
        /// <param name="userInteraction">User interaction for this view model</param>
        /// <param name="serviceProvider">The service provider used by this view model</param>
        /// <param name="trendType">Type of trending chart this view model represents</param>
        /// <param name="isDesigning">Set to true if in tool designing mode, false otherwise</param>
        /// <param name="pagesViewModel">Optional PagesViewModel primarily to help with type descriptor settings for the descriptor
        /// so that a trend chart component's PlotScale property reflects the scale values
        /// in a complex tool.</param>
        public TrendChartViewModel(TrendChartDescriptor descriptor, IUserInteraction userInteraction,
            IServiceProvider serviceProvider, TrendType trendType, bool isDesigning = false, PagesViewModel pagesViewModel = null)
            : base(descriptor, serviceProvider)
        {
            _userInteraction = userInteraction;
            _trendType = trendType;
            _originalDescriptor = descriptor;
            _cursorTextProvider = new CursorTextProvider();
            _pagesViewModel = pagesViewModel;
            ChartViewModel = new ChartViewModel(_cursorTextProvider);
            SetupPlotLegendViewModel(descriptor);
            ZoomRibbonViewModel = new ZoomRibbonViewModel(ChartViewModel);
            _trendChartConfigurations = UserOptionsStore.Singleton.TrendChartConfigurations;
            _trendChartConfigurations.LastUsedEmbeddedDescriptorUpdated += LastUsedEmbeddedDescriptorChanged;
            _trendChartConfigurations.LastUsedConfigurationUpdated += LastUsedConfigurationChanged;
            if (_trendType == TrendType.Embedded ||
                _trendType == TrendType.TearOff)
            {
                // Only Embedded and TearOff charts get a restore-to-default entry. They load
                // through DesignStateChanged, while the other chart types bind straight to the
                // original descriptor.
                _defaultConfiguration = new DefaultsTrendChartConfiguration("Restore to default config", false, _originalDescriptor);
                DesignStateChanged(isDesigning);
            }
            else
            {
                SetDescriptor(_originalDescriptor);
            }

            // Every handler attached in the constructor is detached in Dispose, because the
            // options store is a long-lived singleton that would otherwise keep this view model
            // alive.
            UserOptionsStore.Singleton.Options.TrendChartConfigurations.CollectionChanged +=
                TrendChartConfigurationsChanged;
        }

        public override void Dispose()
        {
            // Dispose can be called more than once. Only the first call detaches the handlers.
            if (IsDisposed)
            {
                return;
            }
            base.Dispose();
            _trendChartConfigurations.LastUsedEmbeddedDescriptorUpdated -= LastUsedEmbeddedDescriptorChanged;
            _trendChartConfigurations.LastUsedConfigurationUpdated -= LastUsedConfigurationChanged;
            UserOptionsStore.Singleton.Options.TrendChartConfigurations.CollectionChanged -=
                TrendChartConfigurationsChanged;
            // The descriptor is removed after the store handlers are gone, so removing plots
            // cannot trigger callbacks from the store into this instance.
            RemoveDescriptor();
            PlotLegendViewModel.PropertyChanged -= PlotLegendViewModelPropertyChanged;
            PlotLegendViewModel?.Dispose();
            ChartViewModel = null;
        }
        #region Properties
        /// <summary>
        /// Trend chart descriptor for this trend chart.
        /// </summary>
        public TrendChartDescriptor TrendChartDescriptor { get; private set; }

        /// <summary>
        /// Chart view model for this trend chart.
        /// </summary>
        public ChartViewModel ChartViewModel { get; private set; }

        /// <summary>
        /// Legend view model for this trend chart.
        /// </summary>
        public PlotLegendViewModel PlotLegendViewModel { get; private set; }

        /// <summary>
        /// Zoom ribbon view model for this trend chart.
        /// </summary>
        public ZoomRibbonViewModel ZoomRibbonViewModel { get; }

        /// <summary>
        /// Legend panel height.
        /// </summary>
        public GridLength LegendHeight
        {
            get { return new GridLength((double) TrendChartDescriptor.LegendHeight); }
            set
            {
                // The legend height is stored as a whole number, so fractional pixel heights are
                // truncated. For example, 120.7 becomes 120.
                TrendChartDescriptor.LegendHeight = (int) value.Value;
                SignalPropertyChanged("LegendHeight");
            }
        }
        
        /// <summary>
        /// The text to upon the button to enable trending for this trend chart.  This value is
        /// legacy -- The text on the button representing that trending is not enabled
        /// is Start.  The text upon that button has been replaced by an image, however.
        /// This property remains to maintain compatibility with import / export.
        /// </summary>
        public string EnableTrendingText
        {
            get { return !TrendingEnabled ? "Start" : "Stop"; }
        }

        /// <summary>
        /// Image resource key representing the trending start / stop button.
        /// </summary>
        public string EnableTrendingImageResourceKey
        {
            get { return !TrendingEnabled ? TrendingStartResourceKey : TrendingStopResourceKey; }
        }

        /// <summary>
        /// The text to display upon the button that allows trending to be paused or switched
        /// to the live display.
        /// </summary>
        public string PauseText
        {
            get { return !IsViewingLiveData ? "Live" : "Freeze"; }
        }

        /// <summary>
        /// Tool tip for pause / ist button.  Needed to remove string concatenation to
        /// make this localizable.
        /// </summary>
        public string PauseToolTipText
        {
            get { return !IsViewingLiveData ? "View live data" : "Freeze current view"; }
        }

        /// <summary>
        /// The image resource key for the trending freeze / live button.
        /// </summary>
        public string PauseTrendingImageResourceKey
        {
            get { return !IsViewingLiveData ? TrendingLiveResourceKey : TrendingPauseResourceKey; }
        }

        /// <summary>
        /// The image resource key for the data logging button.
        /// </summary>
        public string DataLoggingImageResourceKey
        {
            get { return _dataLoggingImageResourceKey; }
            private set
            {
                _dataLoggingImageResourceKey = value;
                SignalPropertyChanged("DataLoggingImageResourceKey");
            }
        }

        /// <summary>
        /// Is data logging currently running for this chart.
        /// </summary>
        public bool IsDataLogging
        {
            get { return _isDataLogging; }
            private set
            {
                _isDataLogging = value;
                SignalPropertyChanged("IsDataLogging");
            }
        }

        /// <summary>
        /// The horizontal range of values to display on the chart and calculate
        /// the plot lines on.
        /// </summary>
        private DateRange HorizontalRange
        {
            get { return ChartViewModel.HorizontalRange; }
            set
            {
                ChartViewModel.HorizontalRange = value;
                // to update the enabled state of the button
                SignalPropertyChanged("PauseText");
                SignalPropertyChanged("PauseTrendingImageResourceKey");
            }
        }

        /// <summary>
        /// List of trend chart configurations that apply to a trend chart.
        ///
        /// This property is OnTheFly aware, therefore when trending on the
        /// fly, the list returned will only be the default configuration and
        /// any configuration that was created on the fly.  When normal,
        /// the default configuration and embedded configurations are returned.
        ///
        /// This was needed because when already trending on the fly, new trend
        /// on the fly chart configurations should be available, and when the
        /// user is screwing around in design, on the fly trend configurations should
        /// not be available because a new default configuration
        /// will be created based on that on the fly configuration.
        /// </summary>
        public List<TrendChartConfiguration> Configurations
        {
            get
            {
                // GetSavedConfigurations is called on every get, and the returned list is then
                // extended here. Callers should not keep the result across property change
                // notifications.
                var configurations = _trendChartConfigurations.GetSavedConfigurations(_trendType == TrendType.OnTheFly, TrendChartDescriptor);
                if (_defaultConfiguration != null)
                {
                    // A null entry is placed between the saved configurations and the default
                    // entry. Anything that binds to or iterates this list must tolerate a null
                    // item. The default entry is only present for Embedded and TearOff charts.
                    configurations.Add(null);
                    configurations.Add(_defaultConfiguration);
                }
                return configurations;
            }
        }

        /// <summary>
        /// Currently selected trend chart configuration for this view model
        /// </summary>
        public TrendChartConfiguration CurrentConfiguration
        {
            get { return _currentTrendConfig; }
            set
            {
                // Selecting any configuration clears the dirty flag first. That includes null,
                // which returns early below without raising a CurrentConfiguration change.
                ConfigurationIsDirty = false;
                _currentTrendConfig = value;
                if (_currentTrendConfig == null)
                {
                    return;
                }
                var telemetry = (ITelemetry)ServiceProvider.GetService(typeof(ITelemetry));
                telemetry?.UsedTrendChartConfigurations();
                        
                try
                {
                    // The legend configuration is captured before RemoveDescriptor. Legend
                    // settings are not stored with configurations, so they carry over from the
                    // last used embedded descriptor.
                    var plotLegendConfiguration = GetCurrentPlotLegendConfiguration();
                    RemoveDescriptor();
                    if (_currentTrendConfig is DefaultsTrendChartConfiguration)
                    {
                        // The default entry always gets a fresh deep copy of the original
                        // descriptor. Edits made while it was selected therefore never persist
                        // into the next restore.
                        _currentTrendConfig.TrendChartDescriptor = _originalDescriptor.DeepCopy();
                    }
                    SetDescriptor(new TrendChartDescriptor(_currentTrendConfig.TrendChartDescriptor,
                        _originalDescriptor.DataLog, plotLegendConfiguration));
                    // A name is kept only if this exact instance is the one saved under that name.
                    // The default entry and unsaved configurations end up with a null name.
                    NewConfigurationName = _trendChartConfigurations.GetSavedConfiguration(_currentTrendConfig.ConfigurationName) == _currentTrendConfig
                        ? _currentTrendConfig.ConfigurationName
                        : null;

                    _trendChartConfigurations.UpdateLastUsedConfiguration(
                        _originalDescriptor, _currentTrendConfig);

                    // A configuration with no saved name is not kept as current. After restoring
                    // defaults, the chart therefore shows no selected saved configuration and is
                    // never marked dirty against it.
                    if (NewConfigurationName == null)
                    {
                        _currentTrendConfig = null;
                    }
                }
                catch (Exception ex)
                {
                    
                    _userInteraction.DisplayError("Error selecting configuration",
                        "Configuration could not be selected: " + ex.Message);
                    var syncContext = (SynchronizationContext)ServiceProvider.GetService(typeof(SynchronizationContext));

                    // The reset to the original descriptor is posted to the synchronization
                    // context instead of running inline. This lets the failing selection finish
                    // unwinding first. The CurrentConfiguration notification is raised again once
                    // the reset completes.
                    syncContext.Post(state =>
                    {
                        // Post a remove/set in a try catch incase this is the thing that is causing the error
                        _currentTrendConfig = null;
                        // The fallback wraps the original descriptor in a new descriptor that
                        // shares its data log. It also records that descriptor as the last used
                        // embedded descriptor, so other charts for the same original follow it.
                        SetDescriptor(new TrendChartDescriptor(_originalDescriptor, _originalDescriptor.DataLog));
                        _trendChartConfigurations.UpdateLastUsedEmbeddedDescriptor(_originalDescriptor, TrendChartDescriptor);
                        NewConfigurationName = null;
                        SignalPropertyChanged("CurrentConfiguration");
                    }, null); 
                }
                SignalPropertyChanged("CurrentConfiguration");
            }
        }

        /// <summary>
        /// Plot Legend Configuration is not stored with the configuration, use the one in the
        /// last used configuration if available. If not use the one from the trend
        /// chart descriptor.
        ///
        /// Note: The Plot Legend Configuration being set is a reference, but it is a new object
        /// when grabbing the descriptor from the last descriptor being used.
        /// </summary>
        private PlotLegendConfiguration GetCurrentPlotLegendConfiguration()
        {
            var lastUsedConfig = _trendChartConfigurations.GetLastUsedEmbeddedDescriptor(_originalDescriptor);
            var plotLegendConfiguration = lastUsedConfig?.PlotLegendConfiguration ?? _originalDescriptor.PlotLegendConfiguration;
            // A deep copy is returned so the new descriptor never shares a legend configuration
            // instance with the last used or original descriptor.
            return plotLegendConfiguration.DeepCopy();
        }

        /// <summary>
        /// New name for the configuration that gets set when the configuration is being saved.
        /// </summary>
        public string NewConfigurationName
        {
            get { return _newConfigName; }
            set
            {
                _newConfigName = value;
                SignalPropertyChanged("NewConfigurationName");
            }
        }

        private bool CanAddPlotTypeDescriptor => _pagesViewModel != null;

        /// <summary>
        /// Updates the current configurations for all potential trend charts
        /// if the embedded descriptor gets changed, but only if the original descriptor
        /// is the one that got changed.
        /// </summary>
        private void LastUsedEmbeddedDescriptorChanged(TrendChartDescriptor originalDescriptor, TrendChartDescriptor updatedDescriptor)
        {
            // This reacts only to updates for this chart's own original descriptor, and not while
            // designing. The check against the current descriptor is by reference. It stops this
            // instance from reloading a descriptor it just published itself through
            // UpdateLastUsedEmbeddedDescriptor.
            if (!_isDesigning && (object)originalDescriptor == _originalDescriptor &&
                (object)updatedDescriptor != TrendChartDescriptor)
            {
                RemoveDescriptor();
                SetDescriptor(updatedDescriptor);
                ConfigurationPropertyChanged();
            }
        }

        /// <summary>
        /// Updates the current configuration for all of the potential trend charts
        /// if any of the potential trend charts get a new configuration, as long as
        /// that configuration isn't the same as the descriptor this instance is being used on,
        /// and the original descriptor is the one that changed.
        /// </summary>
        private void LastUsedConfigurationChanged(TrendChartDescriptor originalDescriptor,
            TrendChartConfiguration updatedConfiguration)
        {
            // The reference check skips reselecting a configuration that is already current. That
            // avoids a second descriptor swap and a second UpdateLastUsedConfiguration round trip.
            if (!_isDesigning && (object)originalDescriptor == _originalDescriptor &&
                (object)updatedConfiguration != CurrentConfiguration)
            {
                CurrentConfiguration = updatedConfiguration;
            }
            // The list is refreshed even when selection is skipped, because the update may have
            // added or renamed a saved configuration.
            SignalPropertyChanged("Configurations");
        }

        /// <summary>
        /// Whether or not trending is enabled for this trend chart view.
        /// </summary>
        public bool TrendingEnabled
        {
            get
            {
                return _dataLog != null && _dataLog.LoggingEnabled;
            }
            private set
            {
                // This flag makes LoggingStateChanged skip recomputing TrendingEnabled while
                // LoggingEnabled is written here. Without it, the state event raised by this write
                // would feed back into this setter.
                _isSettingDataLoggingState = true;
                _dataLog.LoggingEnabled = value;
                _isSettingDataLoggingState = false;
                if (_dataLog.LoggingEnabled)
                {
                    // When trending starts, the view snaps to the last TimeSpan ending now. For
                    // example, a 10 minute span gives a range from now minus 10 minutes to now.
                    ChartViewModel.HorizontalRange = new DateRange(DateTime.Now - ChartViewModel.TimeSpan,
                        DateTime.Now);
                }
                else
                {
                    // When trending stops, the cursors are placed within the range that is
                    // currently shown instead of the view following live data.
                    ChartViewModel.SetPlotCursorRange();
                }
                SignalPropertyChanged("EnableTrendingText");
                SignalPropertyChanged("EnableTrendingImageResourceKey");
                SignalPropertyChanged("PauseText");
                SignalPropertyChanged("PauseTrendingImageResourceKey");
                SignalPropertyChanged("TrendingEnabled");
                // Start, pause and export commands depend on TrendingEnabled, so WPF is asked to
                // re-query their CanExecute state.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Set to true when the current configuration is dirty, false otherwise.
        /// </summary>
        public bool ConfigurationIsDirty
        {
            get { return _configurationIsDirty; }
            private set
            {
                _configurationIsDirty = value;
                SignalPropertyChanged("ConfigurationIsDirty");
            }
        }

        public bool AllowPlotRemoval => _trendType == TrendType.OnTheFly || _trendType == TrendType.QuickTrend;
        #endregion

        #region Methods

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            return new HelpInformationDescriptorViewModel(TrendChartDescriptor.HelpInformation, ServiceProvider,
                () => TrendChartDescriptor.HelpInformation.Description);
        }

        /// <summary>
        /// Sets the descriptor for this view model.
        /// </summary>
        /// <param name="descriptor">The descriptor to set</param>
        protected void SetDescriptor(TrendChartDescriptor descriptor)
        {
            // While this flag is set, AddPlot does not report plots to the shared configurations.
            // ConfigurationPropertyChanged also returns early, so loading a descriptor never marks
            // the configuration dirty or republishes it.
            _removingOrSettingDescriptor = true;
            TrendChartDescriptor = descriptor;
            // The chart options are set before the data log is attached. The plots are added last,
            // after the chart knows the data log time span.
            ChartViewModel.SetOptions(descriptor, TrendChartDescriptor.DataLog.OriginalStartTime, TrendChartDescriptor.DataLog.LastUpdateTime);
            UpdatePlotLegendViewModel(descriptor);
            SetDataLog(TrendChartDescriptor.DataLog);
            base.SetDescriptor(descriptor);
            // A descriptor derived from a configuration takes the original's location and size, so
            // switching configurations does not move or resize the component.
            if (TrendChartDescriptor != _originalDescriptor)
            {
                TrendChartDescriptor.Location = _originalDescriptor.Location;
                TrendChartDescriptor.Size = _originalDescriptor.Size;
            }
            // Handlers are attached after base.SetDescriptor and before the plots are replayed.
            // RemoveDescriptor detaches exactly these same three handlers.
            TrendChartDescriptor.ChildAdded += TrendChartDescriptor_ChildAdded;
            TrendChartDescriptor.ChildRemoved += TrendChartDescriptor_ChildRemoved;
            TrendChartDescriptor.ChildrenOrderChanged += PlotsOrderChanged;
            
            foreach (var plot in TrendChartDescriptor.Plots)
            {
                AddPlot(plot);
            }
            SignalPropertyChanged("PauseText");
            SignalPropertyChanged("PauseTrendingImageResourceKey");
            _removingOrSettingDescriptor = false;
        }

        /// <summary>
        /// Removes the current descriptor and cleans up listeners for events.
        /// </summary>
        protected void RemoveDescriptor()
        {
            _removingOrSettingDescriptor = true;
            // The base descriptor is cleared even when no trend descriptor is set. The early
            // return below leaves the flag set only on that path.
            base.SetDescriptor(null);
            if (TrendChartDescriptor == null)
            {
                return;
            }
            TrendChartDescriptor.ChildAdded -= TrendChartDescriptor_ChildAdded;
            TrendChartDescriptor.ChildRemoved -= TrendChartDescriptor_ChildRemoved;
            TrendChartDescriptor.ChildrenOrderChanged -= PlotsOrderChanged;
            // The data log handlers are detached here, but _dataLog itself is kept. It is replaced
            // by the next SetDataLog.
            if (_dataLog != null)
            {
                _dataLog.ConnectionStatusChanged -= ConnectionStatusChanged;
                _dataLog.LoggingStateChanged -= LoggingStateChanged;
                _dataLog.DataLogCleared -= ClearChartView;
            }
            // Each plot is removed while the flag is set, so plots removed during a descriptor
            // swap are not reported as user removals to the shared configurations.
            foreach (var plot in TrendChartDescriptor.Plots)
            {
                PlotRemoved(plot);
            }
            ChartViewModel.RemoveDescriptor();
            TrendChartDescriptor = null;
            _removingOrSettingDescriptor = false;
        }

        /// <summary>
        /// Sets the data log the chart is linked to.  Also sets the cursor text provider
        /// for this view model's data log so that cursors will show friendly names
        /// when data sources exist in the data log.
        /// </summary>
        protected virtual void SetDataLog(DataLogBase dataLog)
        {
            _dataLog = dataLog;
            _cursorTextProvider.DataLog = _dataLog;
            _dataLog.ConnectionStatusChanged += ConnectionStatusChanged;
            _dataLog.LoggingStateChanged += LoggingStateChanged;
            _dataLog.DataLogCleared += ClearChartView;
            // Trending follows the data log's current state on attach. That also refreshes the
            // pause and start button text and images.
            TrendingEnabled = _dataLog.LoggingEnabled;
        }

        /// <summary>
        /// Called if the configuration made a change on the trend chart descriptor,
        /// it will set the configuration to dirty
        /// </summary>
        private void ConfigurationPropertyChanged()
        {
            // Descriptor swaps raise many plot and property events. This guard keeps them from
            // marking the configuration dirty or publishing a half-built descriptor.
            if (_removingOrSettingDescriptor)
            {
                return;
            }
            // Legend changes made in the view model are copied into the descriptor as a deep copy.
            // This happens only when they differ and are valid, so an invalid in-progress edit is
            // never stored.
            if (!TrendChartDescriptor.PlotLegendConfiguration.Equals(PlotLegendViewModel.PlotLegendConfiguration) &&
                PlotLegendViewModel.PlotLegendConfiguration.IsValid)
            {
                TrendChartDescriptor.PlotLegendConfiguration = PlotLegendViewModel.PlotLegendConfiguration.DeepCopy();
            }
            // With no current configuration, nothing can be dirty.
            ConfigurationIsDirty = CurrentConfiguration?.HasConfigurationChanges(TrendChartDescriptor) ?? false;
            // except when desiging, in which case we want the embedded configuration to change
            // so that when we go into trend on the fly or a trademark trend chart, we see the
            // newly configured version.
            if (!_isDesigning)
            {
                // While designing, the last used embedded descriptor is left untouched. Outside
                // design mode, only Embedded and TearOff charts publish their descriptor.
                // OnTheFly, DataLog and QuickTrend charts never overwrite it.
                if (_trendType == TrendType.Embedded || _trendType == TrendType.TearOff)
                {
                    _trendChartConfigurations.UpdateLastUsedEmbeddedDescriptor(_originalDescriptor, TrendChartDescriptor);
                }
            }
        }

        /// <summary>
        /// Added to this trend chart to let us know that a new plot has been added.
        /// </summary>
        private void TrendChartDescriptor_ChildAdded(IToolGraphNode child)
        {
            var plot = child as Plot;
            if (plot != null)
            {
                AddPlot(plot);
            }
        }

        /// <summary>
        /// Removed to this trend chart to let us know that a plot has been removed.
        /// </summary>
        private void TrendChartDescriptor_ChildRemoved(IToolGraphNode child)
        {
            var plot = child as Plot;
            if (plot != null)
            {
                PlotRemoved(plot);
            }
        }

        /// <summary>
        /// Adds a plot to the chart
        /// </summary>
        private void AddPlot(Plot plot)
        {
            // So that a trend chart component's PlotScale property reflects the scale values:
            // Need to ensure that the custom descriptor factory is associated for each plot that
            // gets added so that reading the style scale properties on a plot won't prompt exceptions
            // that the plot style is not an element in the navigation map.
            // NOTE:  I tried to fix this by erroring in the Plot.StyleScale property setter, but it broke
            // the way it was being used.
            if (CanAddPlotTypeDescriptor)
            {
                // Providers are registered for both the plot and its scale, because the scale's
                // properties are read separately through TypeDescriptor. PlotRemoved removes the
                // same pair.
                TypeDescriptor.AddProvider(
                    TypeDescriptorFactoryProvider.GetFactoryFor(_pagesViewModel, ServiceProvider), plot);
                TypeDescriptor.AddProvider(
                    TypeDescriptorFactoryProvider.GetFactoryFor(_pagesViewModel, ServiceProvider), plot.PlotScale);
            }
            // The live flag is passed as a delegate, so each plot view model reads the current
            // value instead of the value at the moment the plot was added.
            var plotViewModel = ChartViewModel.AddPlot(plot, _dataLog, null, () => IsViewingLiveData, TimeSpan.Zero);
            plot.PropertyChanged += PlotPropertyChanged;
            plotViewModel.PlotValueUpdated += UpdateVisualRange;
            // Only plots the user adds at runtime are propagated to the other charts that share
            // the original descriptor.
            if (!_removingOrSettingDescriptor)
            {
                _trendChartConfigurations.PlotAdded(_originalDescriptor, plot);
            }
            ConfigurationPropertyChanged();
        }

        /// <summary>
        /// If this changes, we need to set the trend chart configuration to dirty, unless
        /// its the state property, which happens after setting a trend chart descriptor and
        /// this isn't reloading the configuration, it's just setting the descriptor.
        /// </summary>
        private void PlotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // State changes come from the data log after a descriptor is set, not from user edits.
            // They must not mark the configuration dirty.
            if (e.PropertyName.Equals("State"))
            {
                return;
            }
            ConfigurationPropertyChanged();
        }

        /// <summary>
        /// Removes a plot from the chart.
        /// </summary>
        private void PlotRemoved(Plot plot)
        {
            if (plot == null)
            {
                return;
            }
            if (CanAddPlotTypeDescriptor)
            {
                // Whatever provider is currently registered is looked up and removed. This assumes
                // the Coercive provider added in AddPlot is still the topmost one.
                TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(plot), plot);
                TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(plot), plot.PlotScale);
            }
            plot.PropertyChanged -= PlotPropertyChanged;
            ChartViewModel.RemovePlot(plot);
            if (!_removingOrSettingDescriptor)
            {
                _trendChartConfigurations.PlotRemoved(_originalDescriptor, plot);
            }
            ConfigurationPropertyChanged();
        }

        /// <summary>
        /// The plots order has changed.  Let the chart know
        /// so that it can update the plot view models if it needs to.
        /// </summary>
        private void PlotsOrderChanged()
        {
            ChartViewModel.ReorderPlots();             
            ConfigurationPropertyChanged();
        }

        /// <summary>
        /// Can the trending of data be enabled.
        /// </summary>
        public bool CanEnableTrending()
        {
            // A disk error blocks starting trending. Stopping is blocked as well, because
            // EnableTrending toggles only through this check.
            return _dataLog != null && _dataLog.State != DataLogBase.LoggingState.DiskError;
        }

        /// <summary>
        /// Starts or stops the tends for this view model.
        /// </summary>
        public void EnableTrending()
        {
            if (!CanEnableTrending())
            {
                return;
            }
            // This toggles trending. Circular buffer telemetry is recorded only when trending
            // turns on.
            TrendingEnabled = !TrendingEnabled;
            if (TrendingEnabled && _dataLog.IsCircularBuffer)
            {
                var telemetry = (ITelemetry)ServiceProvider.GetService(typeof(ITelemetry));
                telemetry?.StartedCircularTrendBuffer();
            }
        }

        /// <summary>
        /// Can the user pause the trending for this chart.
        /// </summary>
        public bool CanPause()
        {
            return TrendingEnabled;
        }

        /// <summary>
        /// Pauses or restarts the trending for this view model.
        /// </summary>
        public void Pause()
        {
            if (!CanPause())
            {
                return;
            }
            // Freezing keeps trending running and only stops the view from following new data.
            // Going live again jumps the range to the last TimeSpan ending at the log's last
            // update time.
            if (IsViewingLiveData)
            {
                TrendChartDescriptor.IsFrozen = true;
                ChartViewModel.SetPlotCursorRange();
            }
            else
            {
                // This goes through the HorizontalRange property, not the chart directly, so the
                // pause button text and image are refreshed.
                HorizontalRange = new DateRange(_dataLog.LastUpdateTime - ChartViewModel.TimeSpan, _dataLog.LastUpdateTime);
            }
        }

        /// <summary>
        /// Can the data log be cleared.
        /// </summary>
        public bool CanClearDataLog()
        {
            return true;
        }

        /// <summary>
        /// Clears the data for this log, if the user accepts all of the data being lost.
        /// </summary>
        public void ClearDataLog()
        {
            if (!CanClearDataLog())
            {
                return;
            }

            // The warning mentions the log file only when the data log has a file name. Clearing
            // removes file data too.
            if (!_userInteraction.WarnUserYesNo("Clear Data?",
                string.IsNullOrEmpty(_dataLog.FileName) ? "Continuing will result in all trend data being lost.  Do you wish to continue?" : "Continuing will result in all trend data being lost, including the data log file data.  Do you wish to continue?"))
            {
                return;
            }

            _dataLog.Clear();
        }

        private void ClearChartView()
        {
            // This runs from the data log's DataLogCleared event, so it also runs when another
            // chart clears the same log.
            ChartViewModel.ClearPlotDataSeries();
            ChartViewModel.RestoreDefaults();
        }

        /// <summary>
        /// Can the trend chart configuration be saved
        /// </summary>
        public bool CanSaveConfig()
        {
            // Saving needs either a typed name or a current configuration. An empty name with a
            // current configuration falls through to the name comparison below.
            return !string.IsNullOrEmpty(NewConfigurationName) || CurrentConfiguration != null;
        }

        /// <summary>
        /// Save the current configuration, or create a new one based on the current revision
        /// of the trend chart.
        /// </summary>
        public void SaveConfig()
        {
            if (!CanSaveConfig())
            {
                return;
            }
            var telemetry = (ITelemetry)ServiceProvider.GetService(typeof(ITelemetry));
            telemetry?.UsedTrendChartConfigurations();
                    
            // The dirty flag is cleared before the overwrite prompt. If the user declines the
            // overwrite, the flag stays cleared even though nothing was saved.
            ConfigurationIsDirty = false;
            
            // A new or different name creates a configuration, or overwrites one that already
            // exists under that name. The same name overwrites the current configuration after
            // confirmation.
            if (CurrentConfiguration == null || !CurrentConfiguration.ConfigurationName.Equals(NewConfigurationName))
            {
                if (_trendChartConfigurations.SavedExists(NewConfigurationName))
                {
                    OverwriteConfig();
                }
                else
                {                    
                    // The configuration stores a new descriptor built from the current one. Later
                    // edits to the chart therefore do not change the saved copy until it is saved
                    // again.
                    var newConfig = new TrendChartConfiguration(NewConfigurationName, _trendType == TrendType.OnTheFly, 
                        new TrendChartDescriptor(TrendChartDescriptor, TrendChartDescriptor.DataLog));
                    _trendChartConfigurations.AddConfiguration(newConfig);
                    CurrentConfiguration = newConfig;
                }
            }
            else
            {
                OverwriteConfig();
            }
            SignalPropertyChanged("Configurations");
        }

        /// <summary>
        /// Overwrites a configuration that already exists.
        /// </summary>
        private void OverwriteConfig()
        {
            if (_userInteraction.AskUserYesNo(null,
                String.Format("The configuration '{0}' already exists. Would you like to overwrite it?", NewConfigurationName)))
            {
                var config = _trendChartConfigurations.GetSavedConfiguration(NewConfigurationName);
                config.TrendChartDescriptor = new TrendChartDescriptor(TrendChartDescriptor, TrendChartDescriptor.DataLog);
                // An overwrite also retags the configuration as on-the-fly or not, based on the
                // chart that saved it last. That changes which charts list it.
                config.IsTrendOnTheFlyConfiguration = _trendType == TrendType.OnTheFly;
                _trendChartConfigurations.SaveConfigurations();
                CurrentConfiguration = config;
            }
        }

        public bool CanDeleteConfig(object configuration)
        {
            // The built-in default entry and the null list entry can never be deleted.
            return configuration is TrendChartConfiguration &&
                   !ReferenceEquals(configuration, _defaultConfiguration);
        }

        public void DeleteConfig(object configuration)
        {
            if (!CanDeleteConfig(configuration))
            {
                return;
            }
            
            var trendChartConfiguration = configuration as TrendChartConfiguration;
            if (trendChartConfiguration != null)
            {
                if (!_userInteraction.AskUserYesNo("Delete Configuration?",
                    string.Format("Are you sure you wish to delete the configuration '{0}'?",
                        trendChartConfiguration.ConfigurationName)))
                {
                    return;
                }
                var telemetry = (ITelemetry)ServiceProvider.GetService(typeof(ITelemetry));
                telemetry?.UsedTrendChartConfigurations();
                    
                _trendChartConfigurations.DeleteConfiguration(trendChartConfiguration);
                SignalPropertyChanged("Configurations");
            }
        }

        /// <summary>
        ///
        /// Method gets called when the design state changes.
        ///
        /// The first time this gets called is after the descriptor was set initially.  When isDesiging is
        /// false, if the descriptor file did not exist, it will sit around set to on the fly trend chart with no
        /// associatd data log.  When the tool enters runtime, the TrendChartDescriptor gets reinitialized
        /// with the file name of the file that gets created from the navigation file due to tool runtime
        /// execution which changes when the data log gets configured for the trend chart.
        ///
        /// When isDesigning is true, then everything is removed and set to match the original descriptor.
        /// When isDesigning is true, we only want to reflect on the fly trend charts that did not have
        /// a data log file existing, but now do, otherwise we want the trend chart to display that it is
        /// being designed.
        /// </summary>
        /// <param name="isDesigning">Set to true if in tool designing mode, false otherwise</param>
        public void DesignStateChanged(bool isDesigning)
        {
            _isDesigning = isDesigning;
            // The field is cleared directly instead of through the property, so no configuration
            // reload is triggered before the descriptor is removed.
            _currentTrendConfig = null;
            RemoveDescriptor();
            var lastUsedEmbeddedDescriptor = _trendChartConfigurations.GetLastUsedEmbeddedDescriptor(_originalDescriptor);
            if (_isDesigning)
            {
                // When entering design mode, logging is stopped only if the run mode storage
                // reconfiguration changed the file name. Only the OnTheFly and Complete states are
                // checked.
                if (_originalDescriptor.DataLog.State == DataLogBase.LoggingState.OnTheFly ||
                    _originalDescriptor.DataLog.State == DataLogBase.LoggingState.Complete)
                {
                    if (lastUsedEmbeddedDescriptor != null &&
                        _originalDescriptor.FileName != lastUsedEmbeddedDescriptor.FileName)
                    {
                        _originalDescriptor.DataLog.LoggingEnabled = false;
                        _userInteraction.InformUser("Data Logging Stopped",
                            "The data logging was stopped for the trend chart because the storage type was reconfigured in run mode.");
                    }
                }
                // In design mode the chart always shows the original descriptor, with no
                // configuration, no name and no dirty flag.
                SetDescriptor(_originalDescriptor);
                _currentTrendConfig = null;
                NewConfigurationName = null;
                ConfigurationIsDirty = false;
                SignalPropertyChanged("CurrentConfiguration");
                return;
            }
            var lastUsedConfiguration =
                _trendChartConfigurations.GetLastUsedConfiguration(_originalDescriptor);
            if (lastUsedConfiguration != null)
            {
                // The last used configuration is restored only if it points at the same log file
                // as the last used embedded descriptor. Otherwise it refers to a different storage
                // setup.
                if (lastUsedEmbeddedDescriptor == null ||
                    lastUsedEmbeddedDescriptor.FileName == lastUsedConfiguration.TrendChartDescriptor.FileName)
                {
                    CurrentConfiguration = lastUsedConfiguration;
                }
                // If the embedded descriptor holds edits beyond the selected configuration, it
                // replaces the configuration's descriptor. Unsaved runtime changes survive a
                // design round trip this way.
                if (lastUsedEmbeddedDescriptor != null && (CurrentConfiguration == null || CurrentConfiguration.HasConfigurationChanges(lastUsedEmbeddedDescriptor)))
                {
                    RemoveDescriptor();
                    SetDescriptor(lastUsedEmbeddedDescriptor);
                }
            }
            else
            {
                // With no history, a fresh descriptor copied from the original is used. The
                // original itself is left as the design-time instance.
                var descriptor = lastUsedEmbeddedDescriptor ?? new TrendChartDescriptor(_originalDescriptor, _originalDescriptor.DataLog);
                
                SetDescriptor(descriptor);
            }
            // The dirty flag is recomputed at the end because the descriptor may have been
            // replaced after the configuration was selected.
            ConfigurationIsDirty = CurrentConfiguration?.HasConfigurationChanges(TrendChartDescriptor) ?? false;
        }

        public void ShowProperties()
        {
            // A second request while the dialog is pending or open is ignored. The flag is cleared
            // in finally, so an exception still re-enables the command.
            if (_showingProperties)
            {
                return;
            }
            _userInteraction.Wait();
            ShowPropertiesAsync();
        }

        /// <summary>
        /// This is async void so ShowProperties can return at once. Any exception other than those
        /// handled by finally would surface on the synchronization context.
        /// </summary>
        private async void ShowPropertiesAsync()
        {
            try
            {
                _showingProperties = true;
                // Want to allow color pickers to close prior to 
                // showing properties as it can be odd to have a window
                // popup right where the picker just opened in the property editor.
                // The pickers close on a double click. 
                // Set this flag to ignore the On_Click for this request if 50 milliseconds
                // doesn't provide enough time.
                await System.Threading.Tasks.Task.Delay(50);
                using (var trendChartPropertiesViewModel =
                    new TrendChartPropertiesViewModel(TrendChartDescriptor, AllowPlotRemoval, ChartViewModel.PlotViewModels, ServiceProvider))
                {
                    _userInteraction.ShowDialog(trendChartPropertiesViewModel);
                }
            }
            finally
            {   
                _userInteraction.StopWaiting();
                _showingProperties = false;
            }
        }

        public bool CanExport()
        {
            return _dataLog.ExportAllowed;
        }

        /// <summary>
        /// Show the export options to the user, and export based on the options they pick.
        /// </summary>
        public virtual void Export()
        {
            using (var exportVm = new ExportOptionsViewModel(GetExportDescriptor, 
                WpfApplicationProperties.Singleton.TrendExportOptions, false, LicenseProvider.IsAdvancedLicenseAuthorized
                ))
            {
                _userInteraction.ShowDialog(exportVm);
            }
        }

        protected ILicenseProvider LicenseProvider => (ILicenseProvider) ServiceProvider.GetService(typeof(ILicenseProvider));

        private ExportDescriptor GetExportDescriptor(ITrendExportOptions trendExportOptions)
        {
            WpfApplicationProperties.Singleton.TrendExportOptions = trendExportOptions;
            // The starting values are inverted so the first plot's data always wins the min and
            // max comparisons. With no plots, the range stays at MaxValue to MinValue.
            DateTime startRange = DateTime.MaxValue, endRange = DateTime.MinValue;
            switch (trendExportOptions.ExportSamples)
            {
                case TrendExportSamples.VisibleX:
                    startRange = ChartViewModel.HorizontalRange.Min;
                    // The visible export range is the chart's minimum plus its TimeSpan. For
                    // example, a minimum of 10:00 with a 5 minute span gives 10:00 to 10:05.
                    endRange = startRange + ChartViewModel.TimeSpan;
                    break;
                case TrendExportSamples.OnlyBetweenCursors:
                    // The cursors can be in either order, so the earlier one becomes the start.
                    // Cursors at 10:07 and 10:03 give 10:03 to 10:07.
                    startRange = ChartViewModel.Cursor1Date < ChartViewModel.Cursor2Date ? ChartViewModel.Cursor1Date : ChartViewModel.Cursor2Date;
                    endRange = ChartViewModel.Cursor1Date < ChartViewModel.Cursor2Date ? ChartViewModel.Cursor2Date : ChartViewModel.Cursor1Date;
                    break;
                default:
                    // The full export covers the union of all plot data. Plots spanning 10:00 to
                    // 10:05 and 10:02 to 10:08 give 10:00 to 10:08.
                    foreach (var plotVm in ChartViewModel.PlotViewModels)
                    {
                        if (plotVm.DataSeries.Count == 0)
                        {
                            continue;
                        }
                        var start = (DateTime) plotVm.DataSeries.XValues[0];
                        var end = (DateTime) plotVm.DataSeries.XValues[plotVm.DataSeries.Count - 1];
                        startRange = startRange > start ? start : startRange;
                        endRange = endRange < end ? end : endRange;
                    }
                    break;
            }
            return new ExportDescriptor(startRange,
                ChartViewModel.TimeSpan,
                trendExportOptions.ResampleDataLog ? trendExportOptions.ResampleRateSeconds : 0f,
                GetParameterValueSampleProviders(startRange, endRange), false,
                true, !_dataLog.IsCircularBuffer
                );
        }

        private List<IParameterValueSampleProvider> GetParameterValueSampleProviders(DateTime startTime, DateTime endTime)
        {
            return WpfApplicationProperties.Singleton.TrendExportOptions.ExportParameters == TrendExportParameters.All ? GetAllParameterValueSampleProviders(startTime, endTime) : GetChartedParameterValueSampleProviders(startTime, endTime, false);
        }

        private List<IParameterValueSampleProvider> GetAllParameterValueSampleProviders(DateTime startTime, DateTime endTime)
        {
            var result = new List<IParameterValueSampleProvider>();
            // Calculated plots exist only in the chart buffers, so their samples come from the
            // plot view models. Every other logged parameter comes from the data log.
            foreach (var plotViewModel in ChartViewModel.PlotViewModels.Where(plotVm => plotVm.Plot.IsCalculatedPlot))
            {
                var parameterDescriptor = new DataLogParameterDescriptor(plotViewModel.Plot.ToolParameterName,
                    plotViewModel.Plot.ParameterValueLog.ParameterDescriptor, plotViewModel.Label,
                    plotViewModel.Units,
                    plotViewModel.Plot.IsCalculatedPlot
                        ? plotViewModel.Plot.ParameterValueLog.ValueDataType
                        : (Type) null);
                result.Add(new DataLogBufferValueSampleProvider(new PlotViewModelParameterValueSampleEnumerator(plotViewModel), parameterDescriptor, plotViewModel.DataLogSourceName,
                    TimeSpan.Zero, startTime, endTime, plotViewModel.Plot.IsCalculatedPlot));
            }

            // All charted non-calculated plots, hidden ones included, are passed to the data log
            // so it can use their labels and units for the parameters it exports.
            var includedNonCalculated = GetChartedParameterValueSampleProviders(startTime, endTime, true);

            // The data log takes a duration instead of an end time. From 10:00 to 10:08, that is 8
            // minutes.
            result.AddRange(_dataLog.GetAllParameterValueSampleProviders(startTime, endTime - startTime, null, TimeSpan.Zero, includedNonCalculated));
            return result;
        }

        protected List<IParameterValueSampleProvider> GetChartedParameterValueSampleProviders(DateTime startTime, DateTime endTime, bool includeHiddenPlots)
        {
            var plotList = new List<IParameterValueSampleProvider>();
            foreach (var plotViewModel in ChartViewModel.PlotViewModels)
            {
                // A charted-only export skips hidden plots unless the caller asks for them.
                if (includeHiddenPlots || plotViewModel.IsVisible)
                {
                    var parameterDescriptor = new DataLogParameterDescriptor(
                        plotViewModel.Plot.ToolParameterName,
                        plotViewModel.Plot.ParameterValueLog.ParameterDescriptor, plotViewModel.Label,
                        plotViewModel.Units,
                        plotViewModel.Plot.IsCalculatedPlot
                            ? plotViewModel.Plot.ParameterValueLog.ValueDataType
                            : (Type) null);
                    plotList.Add(new DataLogBufferValueSampleProvider(new PlotViewModelParameterValueSampleEnumerator(plotViewModel), parameterDescriptor,
                        plotViewModel.DataLogSourceName, TimeSpan.Zero, startTime, endTime, plotViewModel.Plot.IsCalculatedPlot));
                }
            }
            return plotList;
        }

        public virtual bool AllowOpenInWindow => true;

        public void OpenInWindow(double leftPosition, double topPosition)
        {
            (ServiceProvider.GetService(typeof(ITrendService)) as ITrendService)?.ShowInTearoffWindow(leftPosition, topPosition, _originalDescriptor, false);
        }

        private void ConnectionStatusChanged(bool connected)
        {
            // Losing the connection stops trending. Reconnecting does not restart it.
            if (!connected)
            {
                TrendingEnabled = false;
            }
        }

        /// <summary>
        /// When the logging state changes, check to see if the trending state should be set.
        /// </summary>
        private void LoggingStateChanged(DataLogBase.LoggingState loggingState)
        {
            // This check ignores state changes that this view model caused itself through the
            // TrendingEnabled setter. Only external state changes drive trending on or off:
            // OnTheFly and Complete mean enabled, and any other state means disabled.
            if (!_isSettingDataLoggingState)
            {
                TrendingEnabled = loggingState == DataLogBase.LoggingState.OnTheFly || loggingState == DataLogBase.LoggingState.Complete;
            }
            // IsDataLogging stays true in DiskError as well as Complete, so the logging indicator
            // remains shown when the disk fails. Only the image key switches to the error image.
            IsDataLogging = loggingState == DataLogBase.LoggingState.Complete || loggingState == DataLogBase.LoggingState.DiskError;
            DataLoggingImageResourceKey = loggingState == DataLogBase.LoggingState.DiskError  ? DataLoggingErrorResourceKey : DataLoggingResourceKey;
        }

        /// <summary>
        /// Is this chart are we being live with new data.
        /// </summary>
        private bool IsViewingLiveData
        {
            // Live means trending is on and the view is not frozen. A frozen chart keeps
            // collecting data without scrolling.
            get { return TrendingEnabled && !TrendChartDescriptor.IsFrozen; }
        }

        private void UpdateVisualRange(ParameterValueSample sample)
        {
            // New samples move the visible range only when viewing live, so a frozen or stopped
            // view stays where the user left it.
            if (!IsViewingLiveData)
            {
                return;
            }
            ChartViewModel.UpdateVisualRange(_dataLog.LastUpdateTime);
        }

        #region Plot Legend Configuration Methods
        /// <summary>
        /// Set the current plot legend configuration values for this tool trend chart as
        /// the default application wide plot configuration to use.
        /// </summary>
        private void SetDefaultPlotLegendConfiguration()
        {
            // A deep copy is stored so later edits on this chart do not change the
            // application-wide default.
            WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration =
                PlotLegendViewModel.PlotLegendConfiguration.DeepCopy();
        }

        /// <summary>
        /// Change the plot legend configuration for this tool trend chart to have the default application-wide
        /// values.
        /// </summary>
        private void RestoreDefaultPlotLegendConfiguration()
        {
            PlotLegendViewModel.UpdatePlotLegendConfiguration(WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration);
        }

        /// <summary>
        /// Configures the plot value view model for this chart.
        /// </summary>
        private void SetupPlotLegendViewModel(TrendChartDescriptor descriptor)
        {
            var gapService = ServiceProvider.GetService(typeof(IGapApiService)) as IGapApiService;
            // The legend gets its own deep copy. Changes reach the descriptor only through
            // ConfigurationPropertyChanged.
            PlotLegendViewModel = new PlotLegendViewModel(descriptor, descriptor.PlotLegendConfiguration.DeepCopy(),
                ChartViewModel.PlotViewModels,
                PlotLegendConfigurationAction.All, 
                AllowPlotRemoval, gapService, _userInteraction)
            {
                SetAsDefaultPlotLegendConfigurationRequested = SetDefaultPlotLegendConfiguration,
                RestoreDefaultPlotLegendConfigurationRequested = RestoreDefaultPlotLegendConfiguration,
                ShowPropertiesRequested = ShowProperties
            };
            PlotLegendViewModel.PropertyChanged += PlotLegendViewModelPropertyChanged;
        }

        private void PlotLegendViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PlotLegendConfiguration")
            {
                ConfigurationPropertyChanged();
            }
        }

        private void TrendChartConfigurationsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SignalPropertyChanged("Configurations");
        }

        #endregion

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            // These properties change whether a live view exists, so the pause button is
            // refreshed.
            if (e.PropertyName == "TimeSpan" || e.PropertyName == "VisualHorizontalRange" || e.PropertyName == "IsFrozen")
            {
                // to update the enabled state of the button
                SignalPropertyChanged("PauseText");
                SignalPropertyChanged("PauseTrendingImageResourceKey");
            }
            else if (e.PropertyName == "PlotLegendConfiguration")
            {
                UpdatePlotLegendViewModelConfiguration();
            }
            // Every descriptor property change re-evaluates dirtiness and republishes the
            // descriptor. The call is a no-op during descriptor swaps.
            ConfigurationPropertyChanged();
            base.DescriptorPropertyChanged(e);
        }

        private void UpdatePlotLegendViewModelConfiguration()
        {
            if (!PlotLegendViewModel.PlotLegendConfiguration.Equals(TrendChartDescriptor.PlotLegendConfiguration) &&
                TrendChartDescriptor.PlotLegendConfiguration.IsValid)
            {
                // The handler is detached during the push so the legend's change notification does
                // not run ConfigurationPropertyChanged and copy the same configuration back into
                // the descriptor.
                PlotLegendViewModel.PropertyChanged -= PlotLegendViewModelPropertyChanged;
                PlotLegendViewModel.UpdatePlotLegendConfiguration(TrendChartDescriptor.PlotLegendConfiguration);
                PlotLegendViewModel.PropertyChanged += PlotLegendViewModelPropertyChanged;
            }
        }

        private void UpdatePlotLegendViewModel(TrendChartDescriptor descriptor)
        {
            UpdatePlotLegendViewModelConfiguration();
            // The configuration sync above runs against TrendChartDescriptor, not the descriptor
            // parameter. SetDescriptor assigns the property first, so the two match.
            if (descriptor != null)
            {
                PlotLegendViewModel.SetPlotProvider(descriptor);
            }
        }
        #endregion
    }
}
