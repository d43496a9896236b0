// Stand-in for the annotation view models of SciChart.Charting.Model.ChartSeries (not served): what a
// chart needs to place an annotation (view type, axes, coordinates, editing flags) and the events it
// raises while the user selects or drags it. 009's BaseLineAnnotationViewModel implements the
// interface itself; BaseAnnotationViewModel keeps the values for the other annotation view models.
using System;
using SciChart.Charting.Visuals.Annotations;

namespace SciChart.Charting.Model.ChartSeries
{
    public interface IAnnotationViewModel
    {
        event EventHandler Selected;

        event EventHandler Unselected;

        event EventHandler<EventArgs> DragStarted;

        event EventHandler<EventArgs> DragEnded;

        event EventHandler<AnnotationDragDeltaEventArgs> DragDelta;

        event EventHandler IsHiddenChanged;

        Type ViewType { get; }

        bool IsHidden { get; set; }

        string XAxisId { get; set; }

        string YAxisId { get; set; }

        XyDirection DragDirections { get; set; }

        XyDirection ResizeDirections { get; set; }

        AnnotationCoordinateMode CoordinateMode { get; set; }

        AnnotationCanvas AnnotationCanvas { get; set; }

        bool IsEditable { get; set; }

        bool IsSelected { get; set; }

        IComparable X1 { get; set; }

        IComparable X2 { get; set; }

        IComparable Y1 { get; set; }

        IComparable Y2 { get; set; }

        bool CanEditText { get; set; }

        string StyleKey { get; set; }
    }

    public abstract class BaseAnnotationViewModel : ChartViewModelBase, IAnnotationViewModel
    {
        private bool _isHidden;
        private string _xAxisId = Visuals.Axes.AxisBase.DefaultAxisId;
        private string _yAxisId = Visuals.Axes.AxisBase.DefaultAxisId;
        private XyDirection _dragDirections;
        private XyDirection _resizeDirections;
        private AnnotationCoordinateMode _coordinateMode;
        private AnnotationCanvas _annotationCanvas;
        private bool _isEditable;
        private bool _isSelected;
        private IComparable _x1;
        private IComparable _x2;
        private IComparable _y1;
        private IComparable _y2;
        private bool _canEditText;
        private string _styleKey;

        public event EventHandler Selected;

        public event EventHandler Unselected;

        public event EventHandler<EventArgs> DragStarted;

        public event EventHandler<EventArgs> DragEnded;

        public event EventHandler<AnnotationDragDeltaEventArgs> DragDelta;

        public event EventHandler IsHiddenChanged;

        public abstract Type ViewType { get; }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    OnPropertyChanged(nameof(IsHidden));
                    IsHiddenChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string XAxisId
        {
            get { return _xAxisId; }
            set { SetField(ref _xAxisId, value, nameof(XAxisId)); }
        }

        public string YAxisId
        {
            get { return _yAxisId; }
            set { SetField(ref _yAxisId, value, nameof(YAxisId)); }
        }

        public XyDirection DragDirections
        {
            get { return _dragDirections; }
            set { SetField(ref _dragDirections, value, nameof(DragDirections)); }
        }

        public XyDirection ResizeDirections
        {
            get { return _resizeDirections; }
            set { SetField(ref _resizeDirections, value, nameof(ResizeDirections)); }
        }

        public AnnotationCoordinateMode CoordinateMode
        {
            get { return _coordinateMode; }
            set { SetField(ref _coordinateMode, value, nameof(CoordinateMode)); }
        }

        public AnnotationCanvas AnnotationCanvas
        {
            get { return _annotationCanvas; }
            set { SetField(ref _annotationCanvas, value, nameof(AnnotationCanvas)); }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetField(ref _isEditable, value, nameof(IsEditable)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    (value ? Selected : Unselected)?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IComparable X1
        {
            get { return _x1; }
            set { SetField(ref _x1, value, nameof(X1)); }
        }

        public IComparable X2
        {
            get { return _x2; }
            set { SetField(ref _x2, value, nameof(X2)); }
        }

        public IComparable Y1
        {
            get { return _y1; }
            set { SetField(ref _y1, value, nameof(Y1)); }
        }

        public IComparable Y2
        {
            get { return _y2; }
            set { SetField(ref _y2, value, nameof(Y2)); }
        }

        public bool CanEditText
        {
            get { return _canEditText; }
            set { SetField(ref _canEditText, value, nameof(CanEditText)); }
        }

        public string StyleKey
        {
            get { return _styleKey; }
            set { SetField(ref _styleKey, value, nameof(StyleKey)); }
        }
    }
}
