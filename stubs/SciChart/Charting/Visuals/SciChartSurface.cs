// Stand-in for SciChart.Charting.Visuals.SciChartSurface (not served): the 2-D chart control of 009's
// chart views. It holds its axes, series, modifiers and annotations, keeps the zoom state, zooms its
// axes to the extents of their data. It renders nothing (so SuspendUpdates holds nothing back), and
// SetRuntimeLicenseKey keeps no key and unlocks nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;

namespace SciChart.Charting.Visuals
{
    public interface ISciChartController
    {
        void ZoomExtentsX();

        void ZoomExtentsY();
    }

    public interface ISciChartSurface : ISciChartController, ISuspendable
    {
        ZoomStates ZoomState { get; set; }

        IAxis XAxis { get; set; }

        IAxis YAxis { get; set; }

        AxisCollection XAxes { get; }

        AxisCollection YAxes { get; }

        IChartModifierSurface ModifierSurface { get; }
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    public class SciChartSurface : Control, ISciChartSurface
    {
        private AxisCollection _xAxes;
        private AxisCollection _yAxes;
        private ChartModifierBase _chartModifier;
        private ObservableCollection<IRenderableSeries> _renderableSeries;

        public SciChartSurface()
        {
            XAxes = new AxisCollection();
            YAxes = new AxisCollection();
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            // In this stub nothing adds this canvas to a visual tree, so it is never measured or
            // laid out, and its ActualWidth and ActualHeight stay 0. In SciChart the modifier
            // surface is the overlay in the surface's template, sized to the plot area.
            ModifierSurface = new ChartModifierSurface();
            Annotations = new AnnotationCollection();
            Annotations.CollectionChanged += OnAnnotationsChanged;
            AxisAreaLeft = new StackPanel();
        }

        public static void SetRuntimeLicenseKey(string licenseKey)
        {
        }

        /// <summary>
        /// A plain property here: nothing in this stub changes it by itself, not even ZoomExtentsX
        /// or ZoomExtentsY. SciChart's surface updates the zoom state itself as the user zooms.
        /// </summary>
        public ZoomStates ZoomState { get; set; }

        public AxisCollection XAxes
        {
            get { return _xAxes; }
            set { _xAxes = Attach(_xAxes, value, true); }
        }

        public AxisCollection YAxes
        {
            get { return _yAxes; }
            set { _yAxes = Attach(_yAxes, value, false); }
        }

        /// <summary>The first X axis; setting it makes it the only one.</summary>
        public IAxis XAxis
        {
            get { return XAxes?.FirstOrDefault(); }
            set { ReplaceAll(XAxes ?? (XAxes = new AxisCollection()), value); }
        }

        /// <summary>The first Y axis; setting it makes it the only one.</summary>
        public IAxis YAxis
        {
            get { return YAxes?.FirstOrDefault(); }
            set { ReplaceAll(YAxes ?? (YAxes = new AxisCollection()), value); }
        }

        /// <summary>The series drawn; a line series added knows the surface (and through it its axes).</summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return _renderableSeries; }
            set
            {
                if (_renderableSeries != null)
                {
                    _renderableSeries.CollectionChanged -= OnRenderableSeriesChanged;
                    SetParent(_renderableSeries, null);
                }
                _renderableSeries = value;
                if (_renderableSeries != null)
                {
                    _renderableSeries.CollectionChanged += OnRenderableSeriesChanged;
                    SetParent(_renderableSeries, this);
                }
            }
        }

        public AnnotationCollection Annotations { get; }

        public ChartModifierBase ChartModifier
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

        public IChartModifierSurface ModifierSurface { get; }

        /// <summary>The panel that holds the axes aligned to the left of the plot area.</summary>
        public FrameworkElement AxisAreaLeft { get; }

        public IUpdateSuspender SuspendUpdates()
        {
            return new NoRedrawSuspender();
        }

        /// <summary>Asks for a redraw; the stand-in draws nothing.</summary>
        public void InvalidateElement()
        {
        }

        public void ZoomExtentsX()
        {
            ZoomExtents(XAxes);
        }

        public void ZoomExtentsY()
        {
            ZoomExtents(YAxes);
        }

        private void OnAnnotationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (AnnotationBase annotation in e.OldItems)
                {
                    annotation.ModifierSurface = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (AnnotationBase annotation in e.NewItems)
                {
                    annotation.ModifierSurface = ModifierSurface;
                }
            }
        }

        private void OnRenderableSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetParent(e.OldItems, null);
            SetParent(e.NewItems, this);
        }

        private static void SetParent(IList series, SciChartSurface surface)
        {
            foreach (var lineSeries in series?.OfType<FastLineRenderableSeries>() ?? Enumerable.Empty<FastLineRenderableSeries>())
            {
                lineSeries.ParentSurface = surface;
            }
        }

        private static void ZoomExtents(AxisCollection axes)
        {
            if (axes == null)
            {
                return;
            }

            foreach (IAxis axis in axes)
            {
                var maximumRange = axis.GetMaximumRange();
                if (maximumRange != null)
                {
                    axis.VisibleRange = maximumRange;
                }
            }
        }

        private static void ReplaceAll(AxisCollection axes, IAxis axis)
        {
            axes.Clear();
            if (axis != null)
            {
                axes.Add(axis);
            }
        }

        private AxisCollection Attach(AxisCollection oldAxes, AxisCollection newAxes, bool isHorizontal)
        {
            NotifyCollectionChangedEventHandler handler = isHorizontal ? (NotifyCollectionChangedEventHandler)OnXAxesChanged : OnYAxesChanged;
            if (oldAxes != null)
            {
                oldAxes.CollectionChanged -= handler;
                foreach (IAxis axis in oldAxes)
                {
                    SetParent(axis, null, isHorizontal);
                }
            }
            if (newAxes != null)
            {
                newAxes.CollectionChanged += handler;
                foreach (IAxis axis in newAxes)
                {
                    SetParent(axis, this, isHorizontal);
                }
            }
            return newAxes;
        }

        private void OnXAxesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnAxesChanged(e, true);
        }

        private void OnYAxesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnAxesChanged(e, false);
        }

        private void OnAxesChanged(NotifyCollectionChangedEventArgs e, bool isHorizontal)
        {
            if (e.OldItems != null)
            {
                foreach (IAxis axis in e.OldItems)
                {
                    SetParent(axis, null, isHorizontal);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IAxis axis in e.NewItems)
                {
                    SetParent(axis, this, isHorizontal);
                }
            }
        }

        private static void SetParent(IAxis axis, SciChartSurface surface, bool isHorizontal)
        {
            if (axis is AxisBase axisBase)
            {
                axisBase.ParentSurface = surface;
                axisBase.IsHorizontalAxis = isHorizontal;
            }
        }
    }

    /// <summary>The surface's switch for hardware-accelerated drawing; the stand-in draws nothing either way.</summary>
    public static class VisualXcceleratorEngine
    {
        public static bool IsEnabledByDefault { get; set; }
    }
}
