#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKitWpf.Licensing;

#endregion

namespace Obtanix.ToolKitWpf.Tool
{
/// <summary>   Encapsulates a rapid program component for trends. </summary>
	public class QuickToolTrendService : TrendServiceBase
	{

        private readonly PagesViewModel _pagesViewModel;
        private readonly IUserInteraction _userInteraction;

		
        /// <summary>   Initializes a new instance of the QuickToolTrendService class. </summary>
        /// <param name="pagesViewModel">   The pages view model. </param>
        /// <param name="userInteraction">  The user interaction. </param>
        /// <param name="serviceProvider">  The service provider. </param>
        public QuickToolTrendService(PagesViewModel pagesViewModel, IUserInteraction userInteraction, IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            _pagesViewModel = pagesViewModel;
            // The subscription holds this service alive from the pages view model until Dispose
            // removes it.
            _pagesViewModel.PageContainersChanged += PagesViewModelPageContainersChanged;
            _userInteraction = userInteraction;
		}

	    /// <summary>   Releases the page container subscription. </summary>
        public override void Dispose()
        {
            base.Dispose();
            _pagesViewModel.PageContainersChanged -=
                PagesViewModelPageContainersChanged;
        }

        /// <summary>   This method is called when a trend plot is to be added by the user. </summary>
        /// <param name="plots">    The plots. </param>
        /// <param name="pageName"> (Optional) Name of the page. </param>
        public override void AddToTrend(IEnumerable<TrendServicePlotInfo> plots, string pageName = null)
		{
		    var trendChart = GetTrendChart(pageName);
            if (trendChart == null)
            {
                // When no page with that name has a trend chart, including a null page name, a new
                // uniquely named page with a fresh chart is added.
                var newPageContainer = new Page(_pagesViewModel.GetUniquePageContainerName("Trend Chart"));
                _pagesViewModel.InsertPageAfter(newPageContainer);

                // NaN size and location leave the chart unsized and unplaced.
                trendChart = new TrendChartDescriptor(new PlotLegendConfiguration())
                             {
                                 Size = new SerializableSize(Double.NaN, Double.NaN),
                                 Location = new SerializablePoint(Double.NaN, Double.NaN)
                             };

                newPageContainer.AddChild(trendChart);
            }

            foreach(var plotInfo in plots)
            {
                // Each plot is checked against the licence cap on its own, so a batch can be
                // partly added before the limit stops it.
                AddPlot(plotInfo.ToolParameterName, plotInfo.Descriptor, plotInfo.Label, plotInfo.Units, plotInfo.NumberFormat, plotInfo.LocalizedEnumeration, trendChart);
            }
		}

        /// <summary>   Query if this object can add to trend. </summary>
		/// <param name="toolParameterNames">   The tool parameter names. </param>
		/// <returns>   true if we can add to trend, false if not. </returns>
		public override bool CanAddToTrend(IEnumerable<ToolParameterName> toolParameterNames)
		{
		    return true;
		}

        /// <summary>   Gets the trend chart. </summary>
        /// <param name="pageName"> (Optional) Name of the page. </param>
        /// <returns>   The trend chart. </returns>
        private TrendChartDescriptor GetTrendChart(string pageName)
        {
            foreach (var pageContainerViewModel in _pagesViewModel.PageContainerViewModels)
            {
                var page = pageContainerViewModel.PageContainer as Page;
                // Only the first page with a matching name is checked; if it has no trend chart,
                // null is returned even when a later page has one.
                if (page != null && page.Name.ToString().Equals(pageName))
                {
                    return page.Children.FirstOrDefault(child => child is TrendChartDescriptor) as TrendChartDescriptor;
                }
            }

            return null;
        }

        /// <summary>   Adds a plot. </summary>
        /// <param name="toolParameterName">    Name of the tool parameter. </param>
        /// <param name="descriptor">           Information describing the descriptor. </param>
        /// <param name="label">                The label. </param>
        /// <param name="units">                The units. </param>
        /// <param name="numberFormat">         The number format. </param>
        /// <param name="localizedEnum">        The localized enum. </param>
        /// <param name="trendChart">           The trend chart. </param>
        private void AddPlot(ToolParameterName toolParameterName, ParameterDescriptor descriptor,
            LocalizedString label, LocalizedString units, NumberFormat numberFormat, LocalizedEnumeration localizedEnum, TrendChartDescriptor trendChart)
        {
            try
            {
                if (!CanAddPlot(trendChart))
                {
                    _userInteraction.StopWaiting();
                    return;
                }

                // A parameter already plotted on this chart is skipped without any message.
                var existingPlot = trendChart.Plots.FirstOrDefault(plot => plot.ToolParameterName.Equals(toolParameterName));

                if (existingPlot != null)
                    return;

                var parameterValueLog = trendChart.DataLog.AddParameterValueLog(toolParameterName, label, units, descriptor, localizedEnum);

                var addPlot = new Plot(trendChart.GetNextColor(), parameterValueLog,trendChart.EarliestOriginalStartTime, numberFormat, 
                    WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault, WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault,WpfApplicationProperties.Singleton.DefaultPlotScalePosition);

                try
                {
                    trendChart.AddPlot(addPlot);
                }
                catch (Exception e)
                {
                    _userInteraction.InformUser("Error Adding Plot", e.Message);
                    // A plot that fails to add is removed again, so the chart holds no half-added
                    // plot.
                    trendChart.RemovePlot(addPlot);
                }
            }
            finally
            {
                // StopWaiting is called on every path, including the early returns.
                _userInteraction.StopWaiting();
            }
        }

        /// <summary>   Determine if we can can add plot. </summary>
        /// <param name="trendChartDescriptor"> Descriptor for the trend chart. </param>
        /// <returns>   true if we can can add plot, false if not. </returns>
        private bool CanAddPlot(TrendChartDescriptor trendChartDescriptor)
        {
            // Without an advanced licence a chart holds at most 3 plots; the fourth and later ones
            // are refused with a message.
            if (!(LicenseProvider.IsAdvancedLicenseAuthorized) &&
                trendChartDescriptor.Plots.Count >= 3)
            {
                _userInteraction.InformUser("Error Adding Plot", "Only " +
                                                                 3 +
                                                                 " plots are allowed on a chart with the Basic license.  See the help for more information on licenses.");
                return false;
            }

            return true;
        }

        /// <summary>   Pages view model page containers changed. </summary>
        /// <param name="pageContainers">   The page containers. </param>
        /// <param name="designing">        Whether the pages are being designed. </param>
        private void PagesViewModelPageContainersChanged(IPageContainerCollection pageContainers, bool designing)
        {
            NotifyAvailableTrendChartsChanged();
        }

        /// <summary>   Gets the available trend charts. </summary>
        /// <returns>   The available trend charts. </returns>
        public override IEnumerable<string> GetAvailableTrendCharts()
        {
            var trendCharts = new List<string>();

            foreach (var pageContainerViewModel in _pagesViewModel.PageContainerViewModels)
            {
                var page = pageContainerViewModel.PageContainer as Page;

                if (page != null)
                {
                    foreach (var child in page.Children)
                    {
                        if (child is TrendChartDescriptor)
                        {
                            trendCharts.Add(page.Name.ToString());
                            break;
                        }
                    }
                }
            }

            // Callers get null, not an empty list, when no page holds a trend chart.
            return trendCharts.Count > 0 ? trendCharts : null;
        }

        /// <summary>   Gets the license provider. </summary>
        /// <value> A provider for the license. </value>
        private ILicenseProvider LicenseProvider
        {
            get
            {
                // The licence provider is looked up on every access; a missing service makes this
                // null, and CanAddPlot would then throw.
                return ServiceProvider.GetService(typeof(ILicenseProvider)) as ILicenseProvider;
            }
        }
	}
}
