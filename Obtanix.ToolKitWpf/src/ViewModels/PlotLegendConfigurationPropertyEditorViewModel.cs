/*
 * Edits the legend configuration of one trend chart descriptor and writes each change straight
 * back to it. The constructor deep-copies the descriptor's configuration and wraps the copy in a
 * legend view model that offers every action. It subscribes to that view model's PropertyChanged
 * event. When the PlotLegendConfiguration property changes, a fresh copy is written to the
 * descriptor, so changes apply at once rather than on save. That is why SaveConfigurations does
 * nothing here.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class PlotLegendConfigurationPropertyEditorViewModel : PlotLegendConfigurationViewModel
    {
        private TrendChartDescriptor _trendChartDescriptor;
        private PlotLegendConfiguration _plotLegendConfiguration;

        /// <summary>
        /// PlotLegendConfigurationPropertyEditorViewModel Constructor
        /// </summary>
        public PlotLegendConfigurationPropertyEditorViewModel(TrendChartDescriptor trendChartDescriptor)
            : base(false)
        {
            // The base is called with false, so DataLogPlotLegendViewModel stays null and only the
            // trend chart legend is built here.
            _trendChartDescriptor = trendChartDescriptor;

            var cursorTextProvider = new CursorTextProvider();

            // Works on a deep copy, so the descriptor's own instance changes only when the handler
            // below assigns a new copy.
            _plotLegendConfiguration = _trendChartDescriptor.PlotLegendConfiguration.DeepCopy();

            TrendChartLegendViewModel = new PlotLegendViewModel(_plotLegendConfiguration, PlotLegendConfigurationAction.All)
            {
                RestoreDefaultPlotLegendConfigurationRequested = RestoreDefaultTrendChartPlotLegendConfiguration,
                SetAsDefaultPlotLegendConfigurationRequested = SetAsDefaultPlotLegendConfiguration
            };

            // This subscription must be removed in Dispose, before the base disposes the legend
            // view model.
            TrendChartLegendViewModel.PropertyChanged += TrendChartViewModel_PropertyChanged;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            TrendChartLegendViewModel.PropertyChanged -= TrendChartViewModel_PropertyChanged;

            base.Dispose();
        }

        /// <summary>
        /// TrendChartViewModel_PropertyChanged
        /// </summary>
        private void TrendChartViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property notifications are ignored, so only a whole-configuration change
            // triggers a write-back.
            if (e.PropertyName == nameof(PlotLegendViewModel.PlotLegendConfiguration))
            {
                // The handler detaches itself while writing and reattaches afterwards, so any
                // notification raised by the assignment is not handled again.
                TrendChartLegendViewModel.PropertyChanged -= TrendChartViewModel_PropertyChanged;

                // Assigns a new copy, so the descriptor and the editor never share an instance.
                _trendChartDescriptor.PlotLegendConfiguration = _plotLegendConfiguration.DeepCopy();

                TrendChartLegendViewModel.PropertyChanged += TrendChartViewModel_PropertyChanged;
            }

            return;
        }

        /// <summary>
        /// SaveConfigurations
        /// </summary>
        public override void SaveConfigurations()
        {
        }

        /// <summary>
        /// RestoreDefaultTrendChartPlotLegendConfiguration Method
        /// </summary>
        protected override void RestoreDefaultTrendChartPlotLegendConfiguration()
        {
            // Unlike the base, this restores the application-wide stored default rather than the
            // built-in trend chart configuration. It deep-copies that default so editing cannot
            // alter the stored value.
            var defaultTrendChartPlotLegendConfiguration = WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration.DeepCopy();

            TrendChartLegendViewModel.UpdatePlotLegendConfiguration(defaultTrendChartPlotLegendConfiguration);
        }

        /// <summary>
        /// SetAsDefaultPlotLegendConfiguration Method
        /// </summary>
        private void SetAsDefaultPlotLegendConfiguration()
        {
            // Stores a copy, so later edits in this editor do not change the new default.
            WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration = TrendChartLegendViewModel.PlotLegendConfiguration.DeepCopy();
        }
    }
}
