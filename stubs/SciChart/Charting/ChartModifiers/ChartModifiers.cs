// Stand-in for SciChart.Charting.ChartModifiers (not served): the mouse and keyboard behaviours of a
// 2-D chart. 009 derives its zoom, pan, axis-drag and point-edit modifiers from these and overrides
// the handlers; a modifier sees the surface it is on, that surface's axes and modifier surface.
// The surface stand-in does not route input to them; PerformZoom and the axis lookup do their work.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// SciChart's ExecuteOn also has a middle-button value; this stub keeps only these three.
    /// </summary>
    public enum ExecuteOn
    {
        MouseLeftButton,
        MouseRightButton,
        MouseDoubleClick
    }

    /// <summary>
    /// SciChart's ActionType also has Pan; only Zoom is kept here.
    /// </summary>
    public enum ActionType
    {
        Zoom
    }

    /// <summary>
    /// SciChart's AxisDragModes also has Pan; only Scale is kept here.
    /// </summary>
    public enum AxisDragModes
    {
        Scale
    }

    public abstract class ChartModifierBase : FrameworkElement
    {
        private ISciChartSurface _parentSurface;

        internal ModifierGroup ParentGroup { get; set; }

        public ISciChartSurface ParentSurface
        {
            get { return _parentSurface ?? ParentGroup?.ParentSurface; }
            internal set { _parentSurface = value; }
        }

        public IChartModifierSurface ModifierSurface
        {
            get { return ParentSurface?.ModifierSurface; }
        }

        public IAxis YAxis
        {
            get { return ParentSurface?.YAxis; }
        }

        public ExecuteOn ExecuteOn { get; set; }

        public Point GetPointRelativeTo(Point point, IHitTestable relativeTo)
        {
            return ParentSurface is FrameworkElement surface ? HitTestableBounds.GetPoint(point, surface, relativeTo) : point;
        }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierKeyDown(ModifierKeyArgs e)
        {
        }

        public virtual void OnModifierKeyUp(ModifierKeyArgs e)
        {
        }
    }

    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers = new ObservableCollection<ChartModifierBase>();
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        public ObservableCollection<ChartModifierBase> ChildModifiers { get; }

        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartModifierBase modifier in e.OldItems)
                {
                    modifier.ParentGroup = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartModifierBase modifier in e.NewItems)
                {
                    modifier.ParentGroup = this;
                }
            }
        }
    }

    /// <summary>
    /// Only holds its direction and overrides no handler, so unlike SciChart's modifier it never
    /// pans the chart on a drag.
    /// </summary>
    public class ZoomPanModifier : ChartModifierBase
    {
        public XyDirection XyDirection { get; set; }
    }

    /// <summary>
    /// Unlike SciChart's modifier, it never zooms or scrolls on the wheel; ActionType and
    /// XyDirection are stored and never read.
    /// </summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public ActionType ActionType { get; set; }

        public XyDirection XyDirection { get; set; }
    }

    /// <summary>
    /// Empty here, whereas SciChart's modifier zooms the chart to its data extents on a
    /// double-click.
    /// </summary>
    public class ZoomExtentsModifier : ChartModifierBase
    {
    }

    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public bool IsXAxisOnly { get; set; }

        /// <summary>
        /// Zooms the X axes (and, unless IsXAxisOnly, the Y axes) to the data between the two pixel
        /// points of the dragged rectangle.
        /// </summary>
        public virtual void PerformZoom(Point startPoint, Point endPoint)
        {
            if (ParentSurface == null)
            {
                return;
            }

            foreach (IAxis axis in ParentSurface.XAxes)
            {
                ZoomAxis(axis, startPoint.X, endPoint.X);
            }

            if (!IsXAxisOnly)
            {
                foreach (IAxis axis in ParentSurface.YAxes)
                {
                    ZoomAxis(axis, startPoint.Y, endPoint.Y);
                }
            }

            ParentSurface.ZoomState = ZoomStates.UserZooming;
        }

        private static void ZoomAxis(IAxis axis, double fromPixel, double toPixel)
        {
            if (axis.VisibleRange == null)
            {
                return;
            }

            ICoordinateCalculator<double> calculator = axis.GetCurrentCoordinateCalculator();
            double first = calculator.GetDataValue(fromPixel);
            double second = calculator.GetDataValue(toPixel);
            double min = System.Math.Min(first, second);
            double max = System.Math.Max(first, second);
            axis.VisibleRange = axis.VisibleRange is DateRange
                ? (IRange)new DateRange(new System.DateTime((long)min), new System.DateTime((long)max))
                : new DoubleRange(min, max);
        }
    }

    public abstract class AxisDragModifierBase : ChartModifierBase
    {
        public string AxisId { get; set; } = AxisBase.DefaultAxisId;

        public AxisDragModes DragMode { get; set; }

        /// <summary>The axis of the surface whose Id is AxisId; null when there is none.</summary>
        public IAxis CurrentAxis
        {
            get { return ParentSurface == null ? null : GetAxes().FirstOrDefault(axis => axis.Id == AxisId); }
        }

        private protected abstract AxisCollection GetAxes();
    }

    public class XAxisDragModifier : AxisDragModifierBase
    {
        private protected override AxisCollection GetAxes()
        {
            return ParentSurface.XAxes ?? new AxisCollection();
        }
    }

    public class YAxisDragModifier : AxisDragModifierBase
    {
        private protected override AxisCollection GetAxes()
        {
            return ParentSurface.YAxes ?? new AxisCollection();
        }
    }

    /// <summary>One selected data point: its series and its index in the series' data.</summary>
    public class DataPointInfo
    {
        private readonly int _index;

        public DataPointInfo(int index, IRenderableSeries renderableSeries)
        {
            _index = index;
            RenderableSeries = renderableSeries;
        }

        public IRenderableSeries RenderableSeries { get; }

        public IDataSeries DataSeries
        {
            get { return RenderableSeries.DataSeries; }
        }

        public object XValue
        {
            get { return DataSeries.XValues[_index]; }
        }

        public IPointMetadata DataPointMetadata
        {
            get { return DataSeries.Metadata[_index]; }
        }
    }

    public class DataPointSelectionModifier : ChartModifierBase
    {
        public ObservableCollection<DataPointInfo> SelectedPointMarkers { get; } = new ObservableCollection<DataPointInfo>();

        /// <summary>Unmarks and forgets every selected point.</summary>
        public void DeselectAllPointMarkers()
        {
            foreach (DataPointInfo selected in SelectedPointMarkers.ToList())
            {
                if (selected.DataPointMetadata != null)
                {
                    selected.DataPointMetadata.IsSelected = false;
                }
            }
            SelectedPointMarkers.Clear();
        }
    }
}
