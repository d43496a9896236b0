// Stand-in for the series view models of SciChart.Charting.Model.ChartSeries (not served): what a chart
// draws for a series (data, colours, point markers, palette), as 009's BarChartViewModel and
// XYSeriesViewModel set it; nothing is drawn.
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;

namespace SciChart.Charting.Model.ChartSeries
{
    public interface IRenderableSeriesViewModel
    {
        IDataSeries DataSeries { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : ChartViewModelBase, IRenderableSeriesViewModel
    {
        private IDataSeries _dataSeries;
        private Color _stroke;
        private int _strokeThickness;
        private bool _isSelected;
        private IPaletteProvider _paletteProvider;
        private BasePointMarker _pointMarker;
        private BasePointMarker _selectedPointMarker;

        public IDataSeries DataSeries
        {
            get { return _dataSeries; }
            set { SetField(ref _dataSeries, value, nameof(DataSeries)); }
        }

        public Color Stroke
        {
            get { return _stroke; }
            set { SetField(ref _stroke, value, nameof(Stroke)); }
        }

        public int StrokeThickness
        {
            get { return _strokeThickness; }
            set { SetField(ref _strokeThickness, value, nameof(StrokeThickness)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value, nameof(IsSelected)); }
        }

        public IPaletteProvider PaletteProvider
        {
            get { return _paletteProvider; }
            set { SetField(ref _paletteProvider, value, nameof(PaletteProvider)); }
        }

        public BasePointMarker PointMarker
        {
            get { return _pointMarker; }
            set { SetField(ref _pointMarker, value, nameof(PointMarker)); }
        }

        public BasePointMarker SelectedPointMarker
        {
            get { return _selectedPointMarker; }
            set { SetField(ref _selectedPointMarker, value, nameof(SelectedPointMarker)); }
        }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class ColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private double _dataPointWidth;
        private double _zeroLineY;
        private bool _antiAliasing;

        /// <summary>The width of each column as a fraction of the space between points.</summary>
        public double DataPointWidth
        {
            get { return _dataPointWidth; }
            set { SetField(ref _dataPointWidth, value, nameof(DataPointWidth)); }
        }

        /// <summary>The Y value the columns grow from.</summary>
        public double ZeroLineY
        {
            get { return _zeroLineY; }
            set { SetField(ref _zeroLineY, value, nameof(ZeroLineY)); }
        }

        public bool AntiAliasing
        {
            get { return _antiAliasing; }
            set { SetField(ref _antiAliasing, value, nameof(AntiAliasing)); }
        }
    }
}
