using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// The legend of a chart: a row per plot, with the columns its configuration shows (which,
    /// where and how wide), the plots selected in it, and its actions: keeping the configuration
    /// as the default or restoring the default, showing the chart's properties, removing the
    /// selected plots, and finding the parameter of a plot in GAP. Without plots (the legend
    /// configuration editor of the options) only the configuration is edited.
    /// </summary>
    public class PlotLegendViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly PlotLegendConfigurationAction _configurationActions;
        private readonly IGapApiService _gapApiService;
        private readonly IUserInteraction _userInteraction;
        private IPlotProvider _plotProvider;
        private PlotLegendConfiguration _plotLegendConfiguration;
        private IList<PlotViewModelBase> _selectedPlots = new List<PlotViewModelBase>();

        /// <param name="plotProvider">What holds the plots (a trend chart, a data log's options).</param>
        /// <param name="plotLegendConfiguration">The columns shown; the legend edits this copy.</param>
        /// <param name="plotViewModels">The plots of the chart, one row each.</param>
        /// <param name="configurationActions">Which of the default actions are offered.</param>
        /// <param name="showSignalRetrieveSettings">Whether finding a plot's parameter in GAP is offered.</param>
        /// <param name="gapApiService">GAP, where a plot's parameter is found; null without GAP.</param>
        /// <param name="userInteraction">Reports what GAP cannot do.</param>
        public PlotLegendViewModel(IPlotProvider plotProvider, PlotLegendConfiguration plotLegendConfiguration, ObservableCollection<PlotViewModelBase> plotViewModels,
            PlotLegendConfigurationAction configurationActions, bool showSignalRetrieveSettings, IGapApiService gapApiService, IUserInteraction userInteraction)
            : this(plotLegendConfiguration, configurationActions)
        {
            _plotProvider = plotProvider;
            PlotViewModels = plotViewModels;
            ShowSignalRetrieveSettings = showSignalRetrieveSettings;
            _gapApiService = gapApiService;
            _userInteraction = userInteraction;
        }

        /// <param name="plotLegendConfiguration">The columns shown; the legend edits this copy.</param>
        /// <param name="configurationActions">Which of the default actions are offered.</param>
        public PlotLegendViewModel(PlotLegendConfiguration plotLegendConfiguration, PlotLegendConfigurationAction configurationActions)
        {
            _configurationActions = configurationActions;
            PlotViewModels = new ObservableCollection<PlotViewModelBase>();
            PlotLegendConfiguration = plotLegendConfiguration;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when other plots are selected in the legend.
        /// </summary>
        public event Action SelectedPlotsChanged;

        public Action SetAsDefaultPlotLegendConfigurationRequested { get; set; }

        public Action RestoreDefaultPlotLegendConfigurationRequested { get; set; }

        public Action ShowPropertiesRequested { get; set; }

        public ObservableCollection<PlotViewModelBase> PlotViewModels { get; }

        public bool ShowSignalRetrieveSettings { get; }

        /// <summary>
        /// The columns shown; a change of a column is signalled as a change of the configuration.
        /// </summary>
        public PlotLegendConfiguration PlotLegendConfiguration
        {
            get { return _plotLegendConfiguration; }
            private set
            {
                if (_plotLegendConfiguration != null)
                {
                    _plotLegendConfiguration.PropertyChanged -= ConfigurationPropertyChanged;
                }

                _plotLegendConfiguration = value;
                if (_plotLegendConfiguration != null)
                {
                    _plotLegendConfiguration.PropertyChanged += ConfigurationPropertyChanged;
                }

                SignalPropertyChanged(nameof(PlotLegendConfiguration));
            }
        }

        /// <summary>
        /// The plots selected in the legend.
        /// </summary>
        public IList<PlotViewModelBase> SelectedPlots
        {
            get { return _selectedPlots; }
            set
            {
                _selectedPlots = value ?? new List<PlotViewModelBase>();
                foreach (var plotViewModel in PlotViewModels)
                {
                    plotViewModel.IsSelected = _selectedPlots.Contains(plotViewModel);
                }

                SignalPropertyChanged(nameof(SelectedPlots));
                SelectedPlotsChanged?.Invoke();
            }
        }

        /// <summary>
        /// Takes the configuration given (a copy of it) as the columns shown.
        /// </summary>
        public void UpdatePlotLegendConfiguration(PlotLegendConfiguration plotLegendConfiguration)
        {
            PlotLegendConfiguration = plotLegendConfiguration.DeepCopy();
        }

        /// <summary>
        /// The plots now come from another holder (the chart's descriptor was replaced).
        /// </summary>
        public void SetPlotProvider(IPlotProvider plotProvider)
        {
            _plotProvider = plotProvider;
        }

        public bool CanSetAsDefault()
        {
            return _configurationActions != PlotLegendConfigurationAction.RestoreDefault && PlotLegendConfiguration != null && PlotLegendConfiguration.IsValid;
        }

        /// <summary>
        /// Keeps the columns shown as the default of new charts.
        /// </summary>
        public void SetAsDefault()
        {
            SetAsDefaultPlotLegendConfigurationRequested?.Invoke();
        }

        public bool CanRestoreDefault()
        {
            return _configurationActions != PlotLegendConfigurationAction.SetAsDefault;
        }

        /// <summary>
        /// Shows the default columns again.
        /// </summary>
        public void RestoreDefault()
        {
            RestoreDefaultPlotLegendConfigurationRequested?.Invoke();
        }

        public bool CanShowProperties()
        {
            return ShowPropertiesRequested != null;
        }

        public void ShowProperties()
        {
            ShowPropertiesRequested?.Invoke();
        }

        public bool CanRemoveSelectedPlots()
        {
            return _plotProvider != null && SelectedPlots.Count > 0;
        }

        /// <summary>
        /// Takes the selected plots off the chart.
        /// </summary>
        public void RemoveSelectedPlots()
        {
            foreach (var plotViewModel in SelectedPlots.ToArray())
            {
                _plotProvider.RemovePlot(plotViewModel.Plot);
            }

            SelectedPlots = new List<PlotViewModelBase>();
        }

        public bool CanRetrieveSignal(object plotViewModel)
        {
            return ShowSignalRetrieveSettings && _gapApiService != null && _gapApiService.IsAvailable && plotViewModel is PlotViewModelBase;
        }

        /// <summary>
        /// Finds the parameter of the plot in GAP.
        /// </summary>
        public void RetrieveSignal(object plotViewModel)
        {
            var plot = ((PlotViewModelBase)plotViewModel).Plot;
            _gapApiService.GoToField(plot.ParameterName?.ToString(), _userInteraction);
        }

        public void Dispose()
        {
            PlotLegendConfiguration = null;
            _plotProvider = null;
        }

        private void ConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(nameof(PlotLegendConfiguration));
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
