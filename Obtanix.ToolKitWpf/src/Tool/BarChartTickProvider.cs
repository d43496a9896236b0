using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using System.Collections.Generic;

namespace Obtanix.ToolKitWpf.Tool
{
    ///-----------------------------------------------------------------------------------------
    /// <summary>Defines the <see cref="BarChartTickProvider" /></summary>
    ///-----------------------------------------------------------------------------------------
    public class BarChartTickProvider : NumericTickProvider
    {
        private readonly BarChartViewModel _barChartViewModel;

        ///--------------------------------------------------------------------------
        /// <summary>Initializes a new instance of the <see cref="BarChartTickProvider"/> class.</summary>
        /// <param name="barChartViewModel">Bar chart view model</param>
        ///--------------------------------------------------------------------------
        public BarChartTickProvider(BarChartViewModel barChartViewModel) : base()
        {
            _barChartViewModel = barChartViewModel;
        }

        ///--------------------------------------------------------------------------
        /// <summary>The GetMajorTicks.</summary>
        /// <param name="axis">The axis<see cref="IAxisParams"/></param>
        /// <returns>The <see cref="IList{double}"/></returns>
        ///--------------------------------------------------------------------------
        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            List<double> ticks = new List<double>();

            // Always add the low and high values of the bar chart
            ticks.Add(_barChartViewModel.LowValue.Value);

            if (_barChartViewModel.MajorGrid > 0)
            {
                // Interior ticks are spaced evenly. For example low 0, high 100, MajorGrid 4 gives
                // 0, 25, 50, 75, 100.
                var delta = (_barChartViewModel.HighValue.Value - _barChartViewModel.LowValue.Value) / (double)_barChartViewModel.MajorGrid;
                var x = _barChartViewModel.LowValue.Value;
                // The loop stops when the list holds MajorGrid entries, that is the low value plus
                // MajorGrid minus 1 interior ticks, before the high value is added.
                while (ticks.Count < _barChartViewModel.MajorGrid)
                {
                    ticks.Add(x += delta);
                }
            }

            ticks.Add(_barChartViewModel.HighValue.Value);

            return ticks;
        }

        ///--------------------------------------------------------------------------
        /// <summary>The GetMinorTicks.</summary>
        /// <param name="axis">The axis<see cref="IAxisParams"/></param>
        /// <returns>The <see cref="IList{double}"/></returns>
        ///--------------------------------------------------------------------------
        public override IList<double> GetMinorTicks(IAxisParams axis)
        {
            // Returning null means no minor ticks when there is no major grid.
            if (_barChartViewModel.MajorGrid <= 0)
            {
                return null;
            }

            List<double> ticks = new List<double>();

            // Always add the low and high values of the bar chart
            ticks.Add(_barChartViewModel.LowValue.Value);

            // We are using the Y axis so we want total number of tics, not ticks per
            // major grid
            var totalMinorTicks = _barChartViewModel.MinorGrid * _barChartViewModel.MajorGrid;
            // With MinorGrid of zero or less, only the low and high ticks are returned.
            if (_barChartViewModel.MinorGrid > 0)
            {
                var delta = (_barChartViewModel.HighValue.Value - _barChartViewModel.LowValue.Value) / totalMinorTicks;
                var x = _barChartViewModel.LowValue.Value;
                while (ticks.Count < totalMinorTicks)
                {
                    ticks.Add(x += delta);
                }
            }

            ticks.Add(_barChartViewModel.HighValue.Value);

            return ticks;
        }
    }
}
