/*
 * Y axis view model that draws nothing and stays collapsed, yet auto-ranges always, padding 7.5%
 * of the range above and below the data. Its Id is the Guid that the chart shares between the
 * plot's view model and its visible axis.
 */
using System;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class HiddenVerticalAxisViewModel : BaseVerticalAxisViewModel
    {
        private readonly Plot _plot;

        public HiddenVerticalAxisViewModel( Plot plot, Guid id )
        {
            _plot = plot;

            DrawMajorBands = false;
            DrawMinorTicks = false;
            DrawLabels = false;
            DrawMajorTicks = false;
            DrawMajorGridLines = false;
            DrawMinorGridLines = false;
            Id = id.ToString();
            GrowBy = new DoubleRange( 0.075, 0.075 );
            AutoRange = AutoRange.Always;
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Matches by Plot.Equals against the plot given at construction.
        /// </summary>
        public override bool IsForPlot( Plot plot )
        {
            return plot.Equals( _plot );
        }
    }
}
