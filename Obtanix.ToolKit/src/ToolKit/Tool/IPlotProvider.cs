using System;
using System.Collections.Generic;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What holds the plots of a chart (a trend chart, a data log's options): its plots in order,
    /// the logs they may show, and adding, removing and ordering them.
    /// </summary>
    public interface IPlotProvider
    {
        /// <summary>
        /// The plots, in the order they are drawn and listed.
        /// </summary>
        IList<Plot> Plots { get; }

        /// <summary>
        /// The logs a plot can be made of.
        /// </summary>
        IEnumerable<ParameterValueLog> ParameterValueLogs { get; }

        /// <summary>
        /// When the samples of a new plot start.
        /// </summary>
        DateTime EarliestOriginalStartTime { get; }

        /// <summary>
        /// A colour no plot has yet (or the least used).
        /// </summary>
        SerializableColor GetNextColor();

        void AddPlot(Plot plot);

        void RemovePlot(Plot plot);

        bool CanMovePlotUp(Plot plot);

        void MovePlotUp(Plot plot);

        bool CanMovePlotDown(Plot plot);

        void MovePlotDown(Plot plot);

        /// <summary>
        /// Moves the plot to that position in the order.
        /// </summary>
        void SetPlotIndex(Plot plot, int index);
    }
}
