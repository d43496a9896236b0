using System;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// A plot of a trend chart: the samples its parameter has logged to the chart's data log since
    /// the plot was added, and, while the chart trends live, each sample as it is logged.
    /// </summary>
    public class TrendPlotViewModel : PlotViewModelBase
    {
        private readonly DataLogBase _dataLog;
        private ParameterValueLog _parameterValueLog;

        public TrendPlotViewModel(Plot plot, Guid id, DataLogBase dataLog, Func<bool> isLiveTrending, int? capacity, TimeSpan sampleTimeOffset)
            : base(plot, id, isLiveTrending, capacity, sampleTimeOffset)
        {
            _dataLog = dataLog;
            StartDataSeries();
            _parameterValueLog = plot.ParameterValueLog;
            if (_parameterValueLog != null)
            {
                _parameterValueLog.ValueLogged += ValueLogged;
            }
        }

        public override void Dispose()
        {
            if (_parameterValueLog != null)
            {
                _parameterValueLog.ValueLogged -= ValueLogged;
                _parameterValueLog = null;
            }

            base.Dispose();
        }

        protected override IEnumerable<ParameterValueSample> GetSamples()
        {
            return Plot.GetSamples(_dataLog);
        }

        /// <summary>
        /// Samples logged while the chart is frozen (not trending live) are read again when it
        /// follows the samples anew.
        /// </summary>
        private void ValueLogged(ParameterValueSample sample)
        {
            if (IsLiveTrending)
            {
                AppendSample(sample);
            }
        }
    }
}
