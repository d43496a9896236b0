/*
 * Hosts a trend chart in one of two ways: torn off from an existing chart descriptor, or built on
 * the fly around a data log it creates itself. It also lets parameters be added to the chart as
 * plots. The tear-off constructor takes the data log's ownership from the caller's flag, while the
 * on-the-fly constructor creates the log, hands it to the activator and always owns it. Dispose
 * relies on that flag to stop logging and release the log. Adding a plot first passes a duplicate
 * check, then a license-based plot limit read from the current tool document, and only then
 * creates a parameter log on the shared data log.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.Localize;

namespace Obtanix.ToolKitWpf.Tool
{
    public class TrendOnTheFlyViewModel : TrendChartViewModel
    {
        /// <summary>
        /// When true, Dispose switches logging off and disposes the descriptor's data log. The
        /// tear-off constructor takes it from the caller, and the on-the-fly constructor always
        /// sets it.
        /// </summary>
        private readonly bool _disposeDataLog;
        /// <summary>
        /// Null when built through the tear-off constructor, which is why each activation call goes
        /// through a null-conditional.
        /// </summary>
        private readonly DataLogActivator _dataLogActivator;
        private readonly IUserInteraction _userInteraction;
        private const string TrendOnTheFlyWindowTitle = "Trending";

        /// <summary>
        /// Wraps an existing descriptor as a tear-off chart. No activator is stored, so a later
        /// data log swap is not activated here.
        /// </summary>
        public TrendOnTheFlyViewModel(TrendChartDescriptor descriptor, IUserInteraction userInteraction, IServiceProvider serviceProvider, bool disposeDataLog)
            : base(descriptor, userInteraction, serviceProvider, TrendType.TearOff)
        {
            _userInteraction = userInteraction;
            _disposeDataLog = disposeDataLog;
        }

        /// <summary>
        /// Builds a new data log and a copy of the application's default legend configuration, so
        /// legend edits on this chart leave the shared default untouched, then activates the new
        /// log.
        /// </summary>
        public TrendOnTheFlyViewModel(DataLogActivator dataLogActivator, IUserInteraction userInteraction, IServiceProvider serviceProvider)
            : base(new TrendChartDescriptor(new ToolKitDataLog(new DataLogBufferProvider(true)),
                    WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration.DeepCopy()), userInteraction, serviceProvider, TrendType.OnTheFly)
        {
            _userInteraction = userInteraction;
            _dataLogActivator = dataLogActivator;
            _dataLogActivator?.Activate(TrendChartDescriptor.DataLog);
            // The view model created this data log, so it is always the one to dispose it.
            _disposeDataLog = true;
        }

        public override void Dispose()
        {
            if (_disposeDataLog)
            {
                // Logging is turned off first so that no new samples reach a log that is being
                // disposed.
                TrendChartDescriptor.DataLog.LoggingEnabled = false;
                TrendChartDescriptor.DataLog.Dispose();
            }

            base.Dispose();
        }

        public string TrendChartTitle => TrendOnTheFlyWindowTitle;

        public override bool AllowOpenInWindow => false;

        protected IToolDocumentProvider ToolDocumentProvider
        {
            get
            {
                return (IToolDocumentProvider)ServiceProvider.GetService(typeof(IToolDocumentProvider));
            }
        }

        protected bool AllowAddTrendOnTheFly
        {
            get
            {
                // Blocks adding only when the advanced license is missing and the plot count has
                // reached the limit. For example, with a limit of 4, four plots on a basic license
                // give false, while three plots or an advanced license give true.
                if (!LicenseProvider.IsAdvancedLicenseAuthorized && TrendChartDescriptor.Plots.Count >= TrendPlotLimit)
                {
                    return false;
                }
                return true;
            }
        }

        protected uint TrendPlotLimit
        {
            get
            {
                // Without a tool document the limit stays at uint.MaxValue, so the basic-license
                // check never trips.
                uint plotLimit = uint.MaxValue;
                if (ToolDocumentProvider?.ToolDocument != null)
                {
                    plotLimit = ToolDocumentProvider.ToolDocument.TrendPlotLimit;
                }
                return plotLimit;
            }
        }

        public bool CanAddToTrendOnTheFly(ToolParameterName toolParameterName)
        {
            // Compares by ToolParameterName equality, the same test AddToTrendOnTheFly uses to
            // skip duplicates.
            return !TrendChartDescriptor.Plots.Any(plot => plot.ToolParameterName.Equals(toolParameterName));
        }

        public void AddToTrendOnTheFly(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, NumberFormat numberFormat, LocalizedEnumeration localizedEnumeration)
        {
            // A parameter that is already plotted is ignored silently, with no message to the
            // user.
            if (TrendChartDescriptor.Plots.Any(plot => plot.ToolParameterName.Equals(toolParameterName)))
            {
                return;
            }

            if (!AllowAddTrendOnTheFly)
            {
                // The message shows the limit currently reported by the tool document.
                _userInteraction.InformUser("Error Adding Plot", string.Format("Only {0} plots are allowed on a chart with the Basic license.  See the help for more information on licenses.", TrendPlotLimit));
                return;
            }

            // The parameter value log is added to the data log only after both checks pass. The
            // plot starts at the current local time and takes its interpolation, sample display
            // and scale position from application-wide defaults.
            TrendChartDescriptor.AddChild(
                new Plot(TrendChartDescriptor.GetNextColor(),
                    TrendChartDescriptor.DataLog.AddParameterValueLog(toolParameterName, label, units, descriptor, localizedEnumeration),
                        DateTime.Now,
                            numberFormat,
                            WpfApplicationProperties.Singleton.AnalogPlotLinearInterpolationOnByDefault,
                            WpfApplicationProperties.Singleton.ShowPlotSamplesByDefault,
                            WpfApplicationProperties.Singleton.DefaultPlotScalePosition));
        }

        /// <summary>
        /// Lets the activator pick up a replacement data log as well; in tear-off mode there is no
        /// activator, so only the base handling runs.
        /// </summary>
        protected override void SetDataLog(DataLogBase dataLog)
        {
            base.SetDataLog(dataLog);
            _dataLogActivator?.Activate(dataLog);
        }
    }
}
