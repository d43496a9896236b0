// Stand-in for SciChart's 3-D chart (SciChart.Charting3D and its Axis, Model, Modifiers and
// RenderableSeries namespaces; not served): the surface of 009's LookupTable3DChartView with its
// camera, axes, series and modifiers, and the data series that LookupTable3DChartViewModel fills.
// The camera keeps its orbit angles and the series their data series; the camera, axes and series are
// the surface's logical children, so their bindings see its data context. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting3D.Axis;
using SciChart.Charting3D.Model;
using SciChart.Charting3D.Modifiers;
using SciChart.Charting3D.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting3D
{
    public interface ICameraController : ISuspendable
    {
        float OrbitalPitch { get; set; }

        float OrbitalYaw { get; set; }
    }

    public class Camera3D : FrameworkElement, ICameraController
    {
        public static readonly DependencyProperty OrbitalPitchProperty =
            DependencyProperty.Register("OrbitalPitch", typeof(float), typeof(Camera3D), new PropertyMetadata(0f));

        public static readonly DependencyProperty OrbitalYawProperty =
            DependencyProperty.Register("OrbitalYaw", typeof(float), typeof(Camera3D), new PropertyMetadata(0f));

        public float OrbitalPitch
        {
            get { return (float)GetValue(OrbitalPitchProperty); }
            set { SetValue(OrbitalPitchProperty, value); }
        }

        public float OrbitalYaw
        {
            get { return (float)GetValue(OrbitalYawProperty); }
            set { SetValue(OrbitalYawProperty, value); }
        }

        public IUpdateSuspender SuspendUpdates()
        {
            return new NoRedrawSuspender();
        }
    }

    public interface ISciChart3DSurface
    {
        ICameraController Camera { get; }
    }

    public class SciChart3DSurface : Control, ISciChart3DSurface
    {
        private ChartModifierBase3D _chartModifier;
        private ICameraController _camera;
        private NumericAxis3D _xAxis;
        private NumericAxis3D _yAxis;
        private NumericAxis3D _zAxis;

        public SciChart3DSurface()
        {
            RenderableSeries.CollectionChanged += OnRenderableSeriesChanged;
        }

        public ICameraController Camera
        {
            get { return _camera; }
            set { _camera = Adopt(_camera, value); }
        }

        public ObservableCollection<BaseRenderableSeries3D> RenderableSeries { get; } = new ObservableCollection<BaseRenderableSeries3D>();

        public NumericAxis3D XAxis
        {
            get { return _xAxis; }
            set { _xAxis = Adopt(_xAxis, value); }
        }

        public NumericAxis3D YAxis
        {
            get { return _yAxis; }
            set { _yAxis = Adopt(_yAxis, value); }
        }

        public NumericAxis3D ZAxis
        {
            get { return _zAxis; }
            set { _zAxis = Adopt(_zAxis, value); }
        }

        public ChartModifierBase3D ChartModifier
        {
            get { return _chartModifier; }
            set
            {
                if (_chartModifier != null)
                {
                    _chartModifier.ParentSurface = null;
                }
                _chartModifier = value;
                if (_chartModifier != null)
                {
                    _chartModifier.ParentSurface = this;
                }
            }
        }

        protected override IEnumerator LogicalChildren =>
            new object[] { _camera, _xAxis, _yAxis, _zAxis }.Where(child => child != null).Concat(RenderableSeries).GetEnumerator();

        private T Adopt<T>(T oldChild, T newChild)
        {
            RemoveLogicalChild(oldChild);
            AddLogicalChild(newChild);
            return newChild;
        }

        private void OnRenderableSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var series in e.OldItems ?? new object[0])
            {
                RemoveLogicalChild(series);
            }
            foreach (var series in e.NewItems ?? new object[0])
            {
                AddLogicalChild(series);
            }
        }
    }
}

namespace SciChart.Charting3D.Axis
{
    /// <summary>
    /// Empty in this stub. SciChart's 3-D numeric axis carries a visible range, an axis title and
    /// tick settings, and this stub has none of them.
    /// </summary>
    public class NumericAxis3D : FrameworkElement
    {
    }
}

namespace SciChart.Charting3D.Modifiers
{
    public abstract class ChartModifierBase3D : FrameworkElement
    {
        private ISciChart3DSurface _parentSurface;

        internal ModifierGroup3D ParentGroup { get; set; }

        public ISciChart3DSurface ParentSurface
        {
            get { return _parentSurface ?? ParentGroup?.ParentSurface; }
            internal set { _parentSurface = value; }
        }

        public virtual void OnModifierKeyDown(ModifierKeyArgs e)
        {
        }
    }

    /// <summary>Turns the camera around the chart as the user drags; 009's KeyboardOrbitModifier3D adds arrow keys.</summary>
    public class OrbitModifier3D : ChartModifierBase3D
    {
    }

    [ContentProperty("ChildModifiers")]
    public class ModifierGroup3D : ChartModifierBase3D
    {
        public ModifierGroup3D()
        {
            ChildModifiers = new ObservableCollection<ChartModifierBase3D>();
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        public ObservableCollection<ChartModifierBase3D> ChildModifiers { get; }

        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartModifierBase3D modifier in e.OldItems)
                {
                    modifier.ParentGroup = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartModifierBase3D modifier in e.NewItems)
                {
                    modifier.ParentGroup = this;
                }
            }
        }
    }
}

namespace SciChart.Charting3D.RenderableSeries
{
    public enum DrawMeshAs
    {
        SolidMesh,
        Wireframe,
        ContourLines,
        ContourMesh,
        SolidMeshWithWireframe,
        SolidMeshWithContours
    }

    /// <summary>A series of the 3-D surface, drawing its data series.</summary>
    public abstract class BaseRenderableSeries3D : FrameworkElement
    {
        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register("DataSeries", typeof(IDataSeries3D), typeof(BaseRenderableSeries3D), new PropertyMetadata(null));

        public IDataSeries3D DataSeries
        {
            get { return (IDataSeries3D)GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }
    }

    /// <summary>
    /// SciChart's surface mesh series has a DrawMeshAs property and maps heights to colours. This
    /// stub has neither, so no shown code reads the DrawMeshAs values.
    /// </summary>
    public class SurfaceMeshRenderableSeries3D : BaseRenderableSeries3D
    {
    }

    /// <summary>
    /// Unlike SciChart's scatter series, this stub has no point marker property, so a point's look
    /// comes only from whatever reads the PointMetadata3D appended to its data series.
    /// </summary>
    public class ScatterRenderableSeries3D : BaseRenderableSeries3D
    {
    }
}

namespace SciChart.Charting3D.Model
{
    /// <summary>The colour and scale of one 3-D point.</summary>
    public class PointMetadata3D
    {
        public PointMetadata3D(Color color, float scale)
        {
            Color = color;
            Scale = scale;
        }

        public Color Color { get; }

        public float Scale { get; }
    }

    /// <summary>The data of a 3-D series.</summary>
    public interface IDataSeries3D
    {
    }

    public interface IXyzDataSeries3D : IDataSeries3D
    {
    }

    /// <summary>Scattered 3-D points with their metadata, in the order appended.</summary>
    public class XyzDataSeries3D<T> : IXyzDataSeries3D where T : IComparable
    {
        private readonly List<T> _xValues = new List<T>();
        private readonly List<T> _yValues = new List<T>();
        private readonly List<T> _zValues = new List<T>();
        private readonly List<PointMetadata3D> _metadata = new List<PointMetadata3D>();

        public void Append(T x, T y, T z, PointMetadata3D metadata)
        {
            _xValues.Add(x);
            _yValues.Add(y);
            _zValues.Add(z);
            _metadata.Add(metadata);
        }

        public void Clear()
        {
            _xValues.Clear();
            _yValues.Clear();
            _zValues.Clear();
            _metadata.Clear();
        }
    }

    /// <summary>
    /// Heights over a grid of xSize by zSize cells whose X and Z positions come from the two step
    /// functions. The indexer takes [z, x]; To2DArray returns a copy indexed [x, z].
    /// </summary>
    public class NonUniformGridDataSeries3D<T> : IDataSeries3D where T : IComparable
    {
        private readonly T[,] _values;
        private readonly T[] _xSteps;
        private readonly T[] _zSteps;

        public NonUniformGridDataSeries3D(int xSize, int zSize, Func<int, T> xStepMapping, Func<int, T> zStepMapping)
        {
            _values = new T[xSize, zSize];
            _xSteps = new T[xSize];
            _zSteps = new T[zSize];
            for (int x = 0; x < xSize; x++)
            {
                _xSteps[x] = xStepMapping(x);
            }
            for (int z = 0; z < zSize; z++)
            {
                _zSteps[z] = zStepMapping(z);
            }
        }

        public T this[int z, int x]
        {
            get { return _values[x, z]; }
            set { _values[x, z] = value; }
        }

        public T[,] To2DArray()
        {
            return (T[,])_values.Clone();
        }
    }
}
