// Stand-in for SciChart.Charting.Visuals.PointMarkers (not served): the size and colours of the marker
// drawn at each data point (009's XYSeriesViewModel sets them); nothing is drawn.
using System.Windows.Media;

namespace SciChart.Charting.Visuals.PointMarkers
{
    public abstract class BasePointMarker
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public Color Stroke { get; set; }

        public Color Fill { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }
}
