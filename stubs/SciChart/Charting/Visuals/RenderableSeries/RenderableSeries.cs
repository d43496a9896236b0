// Stand-in for SciChart.Charting.Visuals.RenderableSeries (not served): what 009's modifiers and palette
// provider see of a drawn series: its data, its axes, and hit testing of its points.
using System.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; }

        string XAxisId { get; }

        string YAxisId { get; }

        IAxis YAxis { get; }

        IHitTestProvider HitTestProvider { get; }
    }

    public interface IHitTestProvider
    {
        /// <summary>The data point drawn nearest to <paramref name="point"/>, if one lies within <paramref name="radius"/> pixels.</summary>
        HitTestInfo HitTest(Point point, double radius);
    }

    public struct HitTestInfo
    {
        public bool IsHit { get; set; }

        public int DataSeriesIndex { get; set; }
    }
}
