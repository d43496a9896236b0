using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool.PlottingData;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A <see cref="DrawingVisual"/> which renders one data series of an XY chart: a line through
    /// its valued points (closed back to the first one for a closed series) and, when the series
    /// shows them, a dot at each point. Drawn once, at construction; the transform maps the chart's
    /// X and Y values into the plot bounds.
    /// </summary>
    public class DataSeriesDrawingVisual : DrawingVisual
    {
        public DataSeriesDrawingVisual(Rect bounds, DataSeriesViewModel dataSeriesViewModel, Transform transform)
        {
            var color = dataSeriesViewModel.Color;
            var brush = new SolidColorBrush(color == null ? Colors.Black : Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            var pen = new Pen(brush, dataSeriesViewModel.LineThickness);
            pen.Freeze();

            var points = dataSeriesViewModel.DataPointViewModels
                .Where(point => point.IsValued)
                .Select(point => transform.Transform(new Point(point.X.Value, point.Y.Value)))
                .ToList();

            using (var context = RenderOpen())
            {
                // Points outside the scales are clipped to the plot area.
                context.PushClip(new RectangleGeometry(bounds));
                if (points.Count > 1)
                {
                    var geometry = new StreamGeometry();
                    using (var geometryContext = geometry.Open())
                    {
                        geometryContext.BeginFigure(points[0], false, dataSeriesViewModel.IsClosed);
                        geometryContext.PolyLineTo(points.Skip(1).ToList(), true, true);
                    }
                    geometry.Freeze();
                    context.DrawGeometry(null, pen, geometry);
                }
                if (dataSeriesViewModel.ShowDataPoints)
                {
                    double radius = dataSeriesViewModel.DataPointSize / 2;
                    foreach (var point in points)
                    {
                        context.DrawEllipse(brush, null, point, radius, radius);
                    }
                }
                context.Pop();
            }
        }
    }
}
