// Stand-in for the SciChart axis interfaces (not served): IAxisCore is what a label provider sees of
// its axis; IAxis is what modifiers, the zoom history and view code read and set: id, orientation,
// visible and data ranges, zooming, and the pixel/data mapping.
using System.Windows;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public interface IAxisCore
    {
        Style TickLabelStyle { get; set; }
    }

    /// <summary>The axis a tick provider computes ticks for.</summary>
    public interface IAxisParams
    {
    }

    public interface IAxis : IAxisCore, IAxisParams
    {
        string Id { get; set; }

        bool IsHorizontalAxis { get; }

        IRange VisibleRange { get; set; }

        /// <summary>The extent of the data of the series drawn against this axis; null without data.</summary>
        IRange DataRange { get; }

        AutoRange AutoRange { get; set; }

        /// <summary>DataRange, or VisibleRange when there is no data.</summary>
        IRange GetMaximumRange();

        /// <summary>Widens the visible range by the given fractions of its size at the min and max ends.</summary>
        void ZoomBy(double minFraction, double maxFraction);

        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
    }
}
