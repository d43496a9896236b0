using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using System.Collections.Generic;
using System;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Tool
{
	/// <summary>
	/// Owns at most one trend-on-the-fly window, which is created on first use and forgotten again
	/// when it closes.
	/// </summary>
	public class TrendChartWindowService : TrendServiceBase
	{
		/// <summary>
		/// Initialzes a new instance of the <see cref="TrendChartWindowService"/> class.
		/// </summary>
		/// <param name="dataLogActivator">The data log activator.</param>
		/// <param name="serviceProvider">The service provider.</param>
		public TrendChartWindowService(DataLogActivator dataLogActivator,
                                       IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            _dataLogActivator = dataLogActivator;
        }

        /// <summary>
        /// Releases the service.
        /// </summary>
        public override void Dispose()
        {
            // Closing the window raises Closed, which disposes the view model and clears the
            // field.
            base.Dispose();

            CloseAllWindows();
        }

        /// <summary>
        /// Determines if this instance can add to the trend.
        /// </summary>
        /// <param name="toolParameterNames">The tool parameter names.</param>
        /// <returns>
        /// True if can add to the trend, otherwise false.
        /// </returns>
        public override bool CanAddToTrend(IEnumerable<ToolParameterName> toolParameterNames)
        {
            // Without an open window any parameter can be added, because AddToTrend opens a fresh
            // one.
            if (_trendOnTheFlyView == null)
            {
                return true;
            }

            TrendOnTheFlyViewModel viewModel = _trendOnTheFlyView.DataContext as TrendOnTheFlyViewModel;

            // An open window whose data context is not the expected view model accepts nothing.
            if (viewModel == null)
            {
                return false;
            }

            // One parameter the view model refuses rejects the whole set; an empty set returns
            // true.
            foreach(ToolParameterName toolParameterName in toolParameterNames)
            {
                if (!viewModel.CanAddToTrendOnTheFly(toolParameterName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the available trend charts.
        /// </summary>
        /// <returns>
        /// The available trend charts.
        /// </returns>
        public override IEnumerable<string> GetAvailableTrendCharts()
        {
            // tear off windows doesn't need to support this
            return null;
        }

        /// <summary>
        /// Adds to trend.
        /// </summary>
        /// <param name="plots">The plots.</param>
        /// <param name="trendChart">Optional. The trend chart.</param>
        public override void AddToTrend(IEnumerable<TrendServicePlotInfo> plots, string trendChart = null)
        {
            if (_trendOnTheFlyView == null)
            {
                // After this call the field is set, so the loop below can read the data context.
                ShowTrendOnTheFlyWindow();
            }

            foreach (TrendServicePlotInfo plotInfo in plots)
            {
                (_trendOnTheFlyView.DataContext as TrendOnTheFlyViewModel)?.AddToTrendOnTheFly(plotInfo.ToolParameterName, plotInfo.Descriptor, plotInfo.Label, plotInfo.Units, plotInfo.NumberFormat, plotInfo.LocalizedEnumeration);
            }
        }

        /// <summary>
        /// Shows the trend charting configuration window.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public void ShowConfiguration(TrendChartConfiguration configuration)
        {
            if (_trendOnTheFlyView == null)
            {
                ShowTrendOnTheFlyWindow();
            }

            ((TrendOnTheFlyViewModel)_trendOnTheFlyView.DataContext).CurrentConfiguration = configuration;
        }

        /// <summary>
        /// Shows the trend on the fly window.
        /// </summary>
        private void ShowTrendOnTheFlyWindow()
        {
            if (_trendOnTheFlyView == null)
            {
                // The position is applied before Show so the window opens at the stored place
                // instead of a default one.
                _trendOnTheFlyView = new TrendChartWindow();
                WindowPositioner.Singleton.SetWindowPosition(_trendOnTheFlyView, WpfApplicationProperties.TrendOnTheFlyWindowPosition, WindowStartupLocation.Manual);
                _trendOnTheFlyView.DataContext = new TrendOnTheFlyViewModel(_dataLogActivator, GetUserInteraction(_trendOnTheFlyView), ServiceProvider);
                // Telemetry is recorded once per created window, not on each repeated Show.
                _trendOnTheFlyView.Closed += TrendOnTheFlyWindowClosed;

                Telemetry.TrendOnTheFly();
            }

            // Also runs when the window already exists, bringing it back instead of making a
            // second one.
            _trendOnTheFlyView.Show();
        }

        /// <summary>
        /// Closes all windows.
        /// </summary>
        private void CloseAllWindows()
        {
            if (_trendOnTheFlyView != null)
            {
                _trendOnTheFlyView.Close();
            }
        }

        /// <summary>
        /// Handles the Closed event of the TrendOnTheFlyWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void TrendOnTheFlyWindowClosed(object sender, EventArgs e)
        {
            (_trendOnTheFlyView.DataContext as IDisposable).Dispose();
            // Clearing the field lets the next AddToTrend or ShowConfiguration build a new window.
            _trendOnTheFlyView = null;
        }

        /// <summary>
        /// The TrendOnTheFly window that is a tear off.
        /// </summary>
        private TrendChartWindow _trendOnTheFlyView;

        /// <summary>
        /// The tear off trend charts.
        /// </summary>
        private List<TrendChartWindow> _trendCharTearofftWindows = new List<TrendChartWindow>();

        /// <summary>
        /// The data log activator
        /// </summary>
        private readonly DataLogActivator _dataLogActivator;
    }
}
