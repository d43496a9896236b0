// Stand-in for the axis view models of SciChart.Charting.Model.ChartSeries (not served): the settings
// of an axis that 009's vertical axis view models set for binding (id, range, auto-range, drawing
// flags, colours, alignment, labels). Setting VisibleRange raises VisibleRangeChanged.
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    public abstract class AxisBaseViewModel : ChartViewModelBase
    {
        private string _id = AxisBase.DefaultAxisId;
        private Visibility _visibility;
        private AutoRange _autoRange;
        private string _axisTitle;
        private double _fontSize;
        private bool _drawMajorBands = true;
        private bool _drawMinorTicks = true;
        private bool _drawLabels = true;
        private bool _drawMajorTicks = true;
        private bool _drawMajorGridLines = true;
        private bool _drawMinorGridLines = true;
        private string _textFormatting;
        private IRange _growBy;
        private IRange _visibleRange;
        private Brush _tickTextBrush;
        private Brush _borderBrush;
        private Thickness _borderThickness;
        private AxisAlignment _axisAlignment;
        private ILabelProvider _labelProvider;

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public string Id
        {
            get { return _id; }
            set { SetField(ref _id, value, nameof(Id)); }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set { SetField(ref _visibility, value, nameof(Visibility)); }
        }

        public AutoRange AutoRange
        {
            get { return _autoRange; }
            set { SetField(ref _autoRange, value, nameof(AutoRange)); }
        }

        public string AxisTitle
        {
            get { return _axisTitle; }
            set { SetField(ref _axisTitle, value, nameof(AxisTitle)); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { SetField(ref _fontSize, value, nameof(FontSize)); }
        }

        public bool DrawMajorBands
        {
            get { return _drawMajorBands; }
            set { SetField(ref _drawMajorBands, value, nameof(DrawMajorBands)); }
        }

        public bool DrawMinorTicks
        {
            get { return _drawMinorTicks; }
            set { SetField(ref _drawMinorTicks, value, nameof(DrawMinorTicks)); }
        }

        public bool DrawLabels
        {
            get { return _drawLabels; }
            set { SetField(ref _drawLabels, value, nameof(DrawLabels)); }
        }

        public bool DrawMajorTicks
        {
            get { return _drawMajorTicks; }
            set { SetField(ref _drawMajorTicks, value, nameof(DrawMajorTicks)); }
        }

        public bool DrawMajorGridLines
        {
            get { return _drawMajorGridLines; }
            set { SetField(ref _drawMajorGridLines, value, nameof(DrawMajorGridLines)); }
        }

        public bool DrawMinorGridLines
        {
            get { return _drawMinorGridLines; }
            set { SetField(ref _drawMinorGridLines, value, nameof(DrawMinorGridLines)); }
        }

        public string TextFormatting
        {
            get { return _textFormatting; }
            set { SetField(ref _textFormatting, value, nameof(TextFormatting)); }
        }

        public IRange GrowBy
        {
            get { return _growBy; }
            set { SetField(ref _growBy, value, nameof(GrowBy)); }
        }

        public IRange VisibleRange
        {
            get { return _visibleRange; }
            set
            {
                if (Equals(_visibleRange, value))
                {
                    return;
                }

                _visibleRange = value;
                OnPropertyChanged(nameof(VisibleRange));
                VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(value));
            }
        }

        public Brush TickTextBrush
        {
            get { return _tickTextBrush; }
            set { SetField(ref _tickTextBrush, value, nameof(TickTextBrush)); }
        }

        public Brush BorderBrush
        {
            get { return _borderBrush; }
            set { SetField(ref _borderBrush, value, nameof(BorderBrush)); }
        }

        public Thickness BorderThickness
        {
            get { return _borderThickness; }
            set { SetField(ref _borderThickness, value, nameof(BorderThickness)); }
        }

        public AxisAlignment AxisAlignment
        {
            get { return _axisAlignment; }
            set { SetField(ref _axisAlignment, value, nameof(AxisAlignment)); }
        }

        public ILabelProvider LabelProvider
        {
            get { return _labelProvider; }
            set { SetField(ref _labelProvider, value, nameof(LabelProvider)); }
        }
    }

    public class NumericAxisViewModel : AxisBaseViewModel
    {
    }
}
