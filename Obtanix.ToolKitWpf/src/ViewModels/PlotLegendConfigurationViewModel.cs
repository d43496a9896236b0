/*
 * Backs a settings view with two legend editors, one for data logs and one for trend charts. Each
 * editor starts from a deep copy of the application-wide default in
 * WpfApplicationProperties.Singleton. A restore request replaces an editor's configuration with
 * the built-in default from PlotLegendConfiguration. SaveConfigurations copies both current
 * configurations back as the new application defaults. When the constructor flag is false, neither
 * editor is created. The restore and save methods read the legend view models directly, so a
 * derived class must set them or override those methods.
 */
using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class PlotLegendConfigurationViewModel : IDisposable
    {

        /// <summary>
        /// PlotLegendConfigurationViewModel Constructor
        /// </summary>
        public PlotLegendConfigurationViewModel(bool initializePlotLegends = true)
        {
            // False leaves both properties null for a derived class to fill.
            if (initializePlotLegends)
            {
                // These editors offer only RestoreDefault, unlike the property editor, which
                // passes All.
                DataLogPlotLegendViewModel = new PlotLegendViewModel(WpfApplicationProperties.Singleton.DefaultDataLogPlotLegendConfiguration.DeepCopy(), PlotLegendConfigurationAction.RestoreDefault)
                {
                    RestoreDefaultPlotLegendConfigurationRequested = RestoreDefaultDataLogPlotLegendConfiguration
                };

                TrendChartLegendViewModel = new PlotLegendViewModel(WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration.DeepCopy(), PlotLegendConfigurationAction.RestoreDefault)
                {
                    RestoreDefaultPlotLegendConfigurationRequested = RestoreDefaultTrendChartPlotLegendConfiguration
                };
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {
            // Null-conditional because both view models may be unset when the constructor received
            // false.
            DataLogPlotLegendViewModel?.Dispose();
            TrendChartLegendViewModel?.Dispose();
        }

        /// <summary>
        /// DataLogPlotLegendViewModel
        /// </summary>
        public PlotLegendViewModel DataLogPlotLegendViewModel { get; private set; }

        /// <summary>
        /// TrendChartLegendViewModel
        /// </summary>
        public PlotLegendViewModel TrendChartLegendViewModel { get; protected set; }

        /// <summary>
        /// RestoreDefaultDataLogPlotLegendConfiguration Method
        /// </summary>
        private void RestoreDefaultDataLogPlotLegendConfiguration()
        {
            // Restores the built-in default, not the saved application default, so previously
            // saved changes are discarded in the editor.
            DataLogPlotLegendViewModel.UpdatePlotLegendConfiguration(PlotLegendConfiguration.GetDefaultDataLogConfiguration());
        }

        /// <summary>
        /// RestoreDefaultTrendChartPlotLegendConfiguration Method
        /// </summary>
        protected virtual void RestoreDefaultTrendChartPlotLegendConfiguration()
        {
            TrendChartLegendViewModel.UpdatePlotLegendConfiguration(PlotLegendConfiguration.GetDefaultTrendChartConfiguration());
        }

        /// <summary>
        /// SaveConfigurations
        /// </summary>
        public virtual void SaveConfigurations()
        {
            // Copies are stored, so further edits in these editors do not change the saved
            // defaults until the next save.
            WpfApplicationProperties.Singleton.DefaultDataLogPlotLegendConfiguration = DataLogPlotLegendViewModel.PlotLegendConfiguration.DeepCopy();
            WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration = TrendChartLegendViewModel.PlotLegendConfiguration.DeepCopy();
        }
    }
}
