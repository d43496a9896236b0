// Stand-in for SciChart.Charting.Visuals.RenderableSeries (not served): what 009's modifiers and palette
// provider see of a drawn series: its data, its axes, and hit testing of its points; and the line
// series 009's chart view puts on its surfaces. Nothing is drawn.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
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

    /// <summary>
    /// A series drawn as a line through the points of its data series, against the axes of its
    /// surface that have its axis ids; a hit is the point drawn nearest, within the radius.
    /// </summary>
    public class FastLineRenderableSeries : IRenderableSeries, IHitTestProvider
    {
        public IDataSeries DataSeries { get; set; }

        public string XAxisId { get; set; } = AxisBase.DefaultAxisId;

        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;

        public Color Stroke { get; set; }

        public bool IsVisible { get; set; } = true;

        /// <summary>The surface whose RenderableSeries hold the series.</summary>
        internal SciChartSurface ParentSurface { get; set; }

        public IAxis XAxis => ParentSurface?.XAxes?.FirstOrDefault(axis => axis.Id == XAxisId);

        public IAxis YAxis => ParentSurface?.YAxes?.FirstOrDefault(axis => axis.Id == YAxisId);

        public IHitTestProvider HitTestProvider => this;

        public HitTestInfo HitTest(Point point, double radius)
        {
            var hit = new HitTestInfo { DataSeriesIndex = -1 };
            var xAxis = XAxis as AxisBase;
            var yAxis = YAxis as AxisBase;
            if (!IsVisible || DataSeries == null || xAxis?.VisibleRange == null || yAxis?.VisibleRange == null)
            {
                return hit;
            }

            double nearest = double.MaxValue;
            for (int index = 0; index < DataSeries.Count; index++)
            {
                double dx = xAxis.GetCoordinate((IComparable)DataSeries.XValues[index]) - point.X;
                double dy = yAxis.GetCoordinate((IComparable)DataSeries.YValues[index]) - point.Y;
                double distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance < nearest)
                {
                    nearest = distance;
                    hit.DataSeriesIndex = index;
                }
            }
            hit.IsHit = nearest <= radius;
            return hit;
        }
    }
}
