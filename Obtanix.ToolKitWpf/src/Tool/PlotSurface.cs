/*
 * A WPF element that draws an XY plot as a stack of DrawingVisual children: a background with
 * border, vertical and horizontal grid lines, and one visual per data series. Every dependency
 * property change, every size change and every change to the Data collection calls
 * PopulateDrawingVisuals. That method discards all children and rebuilds them from the current
 * property values; nothing is updated in place. The children are kept in _drawingVisuals, which
 * VisualChildrenCount and GetVisualChild expose to WPF, so the list and the registered children
 * must stay in step. Grid lines use a plain data-to-pixel scale, while series use
 * GetDrawingTransform, which also flips the y axis and shifts by the scale lows and the border.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Media = System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class PlotSurface : FrameworkElement
    {
        #region Variable Declarations
        /// <summary>
        /// The list order is the drawing order: background first, then grid lines, then series on
        /// top, since WPF renders visual children by index.
        /// </summary>
        private List<DrawingVisual> _drawingVisuals = new List<DrawingVisual>();
        #endregion

        #region Constructors

        public PlotSurface()
        {
            // Snaps layout to whole device pixels, which keeps the thin border and grid lines
            // sharp.
            UseLayoutRounding = true;
            // Every visual is built from ActualWidth and ActualHeight at creation, so a resize
            // must rebuild them all.
            SizeChanged += PlotSurface_SizeChanged;
        }
        #endregion
        #region Background Property
        /// <summary>
        /// Defaults to black. Like each property below, a change rebuilds every visual, so setting
        /// several properties in a row rebuilds once per change.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(PlotSurface),
                new UIPropertyMetadata(Media.Brushes.Black, OnBackgroundChanged));

        public Brush Background
        {
            get
            {
                return (Brush)GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }

        private static void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region GridLineColor Property
        public static readonly DependencyProperty GridLineColorProperty =
            DependencyProperty.Register("GridLineColor", typeof(Color), typeof(PlotSurface),
                new UIPropertyMetadata(Colors.WhiteSmoke, OnGridLineColorChanged));

        public Color GridLineColor
        {
            get
            {
                return (Color)GetValue(GridLineColorProperty);
            }
            set
            {
                SetValue(GridLineColorProperty, value);
            }
        }

        private static void OnGridLineColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region Border Color Property
        public static readonly DependencyProperty BorderColorProperty =
            DependencyProperty.Register("BorderColor", typeof(Color), typeof(PlotSurface),
                new UIPropertyMetadata(Colors.WhiteSmoke, OnBorderColorChanged));

        public Color BorderColor
        {
            get
            {
                return (Color)GetValue(BorderColorProperty);
            }
            set
            {
                SetValue(BorderColorProperty, value);
            }
        }

        private static void OnBorderColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region VerticalLineWidth Property
        public static readonly DependencyProperty VerticalLineWidthProperty =
            DependencyProperty.Register("VerticalLineWidth", typeof(double), typeof(PlotSurface),
                new UIPropertyMetadata(1.0, OnVerticalLineWidthChanged));

        public double VerticalLineWidth
        {
            get
            {
                return (double)GetValue(VerticalLineWidthProperty);
            }
            set
            {
                SetValue(VerticalLineWidthProperty, value);
            }
        }

        private static void OnVerticalLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region VerticalLineStyle Property
        public static readonly DependencyProperty VerticalLineStyleProperty =
            DependencyProperty.Register("VerticalLineStyle", typeof(Media.DashStyle), typeof(PlotSurface),
                new UIPropertyMetadata(Media.DashStyles.Dash, OnVerticalLineStyleChanged));

        public Media.DashStyle VerticalLineStyle
        {
            get
            {
                return (Media.DashStyle)GetValue(VerticalLineStyleProperty);
            }
            set
            {
                SetValue(VerticalLineStyleProperty, value);
            }
        }

        private static void OnVerticalLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region VerticalLineInterval Property
        /// <summary>
        /// Registered without a default value, so it starts at 0.0 until set.
        /// </summary>
        public static readonly DependencyProperty VerticalLineIntervalProperty =
            DependencyProperty.Register("VerticalLineInterval", typeof(double), typeof(PlotSurface),
                new UIPropertyMetadata(OnVerticalLineIntervalChanged));

        public double VerticalLineInterval
        {
            get
            {
                return (double)GetValue(VerticalLineIntervalProperty);
            }
            set
            {
                SetValue(VerticalLineIntervalProperty, value);
            }
        }

        private static void OnVerticalLineIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region HorizontalLineWidth Property
        public static readonly DependencyProperty HorizontalLineWidthProperty =
            DependencyProperty.Register("HorizontalLineWidth", typeof(double), typeof(PlotSurface),
                new UIPropertyMetadata(1.0, OnHorizontalLineWidthChanged));

        public double HorizontalLineWidth
        {
            get
            {
                return (double)GetValue(HorizontalLineWidthProperty);
            }
            set
            {
                SetValue(HorizontalLineWidthProperty, value);
            }
        }

        private static void OnHorizontalLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region HorizontalLineStyle Property
        public static readonly DependencyProperty HorizontalLineStyleProperty =
            DependencyProperty.Register("HorizontalLineStyle", typeof(Media.DashStyle), typeof(PlotSurface),
                new UIPropertyMetadata(Media.DashStyles.Dash, OnHorizontalLineStyleChanged));

        public Media.DashStyle HorizontalLineStyle
        {
            get
            {
                return (Media.DashStyle)GetValue(HorizontalLineStyleProperty);
            }
            set
            {
                SetValue(HorizontalLineStyleProperty, value);
            }
        }

        private static void OnHorizontalLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region HorizontalLineInterval Property
        /// <summary>
        /// Registered without a default value, so it starts at 0.0 until set.
        /// </summary>
        public static readonly DependencyProperty HorizontalLineIntervalProperty =
            DependencyProperty.Register("HorizontalLineInterval", typeof(double), typeof(PlotSurface),
                new UIPropertyMetadata(OnHorizontalLineIntervalChanged));

        public double HorizontalLineInterval
        {
            get
            {
                return (double)GetValue(HorizontalLineIntervalProperty);
            }
            set
            {
                SetValue(HorizontalLineIntervalProperty, value);
            }
        }

        private static void OnHorizontalLineIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region BorderStyle Property
        public static readonly DependencyProperty BorderStyleProperty =
            DependencyProperty.Register("BorderStyle", typeof(Media.DashStyle), typeof(PlotSurface),
                new UIPropertyMetadata(Media.DashStyles.Solid, OnBorderStyleChanged));

        public Media.DashStyle BorderStyle
        {
            get
            {
                return (Media.DashStyle)GetValue(BorderStyleProperty);
            }
            set
            {
                SetValue(BorderStyleProperty, value);
            }
        }

        private static void OnBorderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region BorderWidth Property
        public static readonly DependencyProperty BorderWidthProperty =
            DependencyProperty.Register("BorderWidth", typeof(double), typeof(PlotSurface),
                new UIPropertyMetadata(1.0, OnBorderWidthChanged));

        public double BorderWidth
        {
            get
            {
                return (double)GetValue(BorderWidthProperty);
            }
            set
            {
                SetValue(BorderWidthProperty, value);
            }
        }

        private static void OnBorderWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region Data Property
        /// <summary>
        /// Replacing the collection rebuilds the plot and subscribes to the new collection's
        /// changes.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(ObservableCollection<DataSeriesViewModel>), typeof(PlotSurface),
                new UIPropertyMetadata(OnDataChanged));

        public ObservableCollection<DataSeriesViewModel> Data
        {
            get
            {
                return (ObservableCollection<DataSeriesViewModel>)GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface thisPlotSurface = d as PlotSurface;
            if (thisPlotSurface != null)
            {
                thisPlotSurface.InitializeDataSeries();
            }
        }

        /// <summary>
        /// Subscribing lets adds, removes and resets in the collection trigger a rebuild; a null
        /// collection just draws an empty plot.
        /// </summary>
        private void InitializeDataSeries()
        {
            if (Data != null)
            {
                Data.CollectionChanged += DataSeriesCollectionChanged;
            }
            PopulateDrawingVisuals();
        }
        #endregion

        #region Scale
        /// <summary>
        /// The four scale properties share OnScaleChanged and default to 0. While high equals low,
        /// dataBounds has zero size and the grid lines are skipped.
        /// </summary>
        public static readonly DependencyProperty XScaleHighProperty =
        DependencyProperty.Register("XScaleHigh", typeof(double), typeof(PlotSurface),
            new UIPropertyMetadata(OnScaleChanged));

        public double XScaleHigh
        {
            get
            {
                return (double)GetValue(XScaleHighProperty);
            }
            set
            {
                SetValue(XScaleHighProperty, value);
            }
        }

        public static readonly DependencyProperty XScaleLowProperty =
            DependencyProperty.Register("XScaleLow", typeof(double), typeof(PlotSurface),
                                        new UIPropertyMetadata(OnScaleChanged));

        public double XScaleLow
        {
            get
            {
                return (double)GetValue(XScaleLowProperty);
            }
            set
            {
                SetValue(XScaleLowProperty, value);
            }
        }

        public static readonly DependencyProperty YScaleHighProperty =
        DependencyProperty.Register("YScaleHigh", typeof(double), typeof(PlotSurface),
            new UIPropertyMetadata(OnScaleChanged));

        public double YScaleHigh
        {
            get
            {
                return (double)GetValue(YScaleHighProperty);
            }
            set
            {
                SetValue(YScaleHighProperty, value);
            }
        }

        public static readonly DependencyProperty YScaleLowProperty =
            DependencyProperty.Register("YScaleLow", typeof(double), typeof(PlotSurface),
                                        new UIPropertyMetadata(OnScaleChanged));

        public double YScaleLow
        {
            get
            {
                return (double)GetValue(YScaleLowProperty);
            }
            set
            {
                SetValue(YScaleLowProperty, value);
            }
        }

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotSurface).PopulateDrawingVisuals();
        }
        #endregion

        #region Data Series Handling
        /// <summary>
        /// Any add, remove, replace, move or reset of series rebuilds the plot; changes inside a
        /// series object are not observed here.
        /// </summary>
        private void DataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PopulateDrawingVisuals();
        }

        /// <summary>
        /// Maps data coordinates to pixels inside the border. For example, with X 0..10, Y 0..100,
        /// bounds 200x100 and BorderWidth 1, the point (5, 25) becomes (5, -75), then (100, 75),
        /// then (101, 76).
        /// </summary>
        private Media.Transform GetDrawingTransform(Rect bounds)
        {
            //The WPF graphics origin is in the top left corner and [0, 0]
            //To make the Plot work as a normal XY Chart, the coordinate system has to be recalculated.
            TransformCollection transformCollection = new TransformCollection();
            // Shifting by -YScaleHigh puts the top of the data range at y = 0, and the negative y
            // scale that follows makes larger values go upward.
            transformCollection.Add(new TranslateTransform(-XScaleLow, -YScaleHigh));
            transformCollection.Add(new ScaleTransform(bounds.Width/(XScaleHigh - XScaleLow),
                                                       -bounds.Height/(YScaleHigh - YScaleLow)));
            transformCollection.Add(new TranslateTransform(BorderWidth, BorderWidth));

            return new TransformGroup()
                {
                    Children = transformCollection,
                };
        }
        #endregion

        #region Drawin Oreders
        /// <summary>
        /// Removes the old children from both the visual and logical trees before clearing the
        /// list; otherwise they would remain parented to this element.
        /// </summary>
        private void PopulateDrawingVisuals()
        {
            foreach (var drawingVisual in _drawingVisuals)
            {
                RemoveVisualChild(drawingVisual);
                RemoveLogicalChild(drawingVisual);
            }
            _drawingVisuals.Clear();

            // Abs lets a reversed range (low greater than high) still count as non-empty; the grid
            // transform then gets a negative scale.
            var dataBounds = new Rect(0, 0, Math.Abs(XScaleHigh - XScaleLow),
                                      Math.Abs(YScaleHigh - YScaleLow));
            var plotBounds = new Rect(0, 0, ActualWidth, ActualHeight);
            // The background covers the full element, while everything after it uses plotBounds
            // shrunk by BorderWidth on each side. For example, 200x100 with a border of 2 gives
            // (2, 2, 196, 96).
            _drawingVisuals.Add(new BackgroundDrawingVisual(
                                    new Rect(0, 0, ActualWidth, ActualHeight),
                                    Background, BorderColor, BorderStyle, BorderWidth));

            // From here on, plotBounds is the area inside the border.
            plotBounds.Inflate(-BorderWidth, -BorderWidth);
            //Draw Gridlines.
            if ((dataBounds.Width > 0) && (dataBounds.Height > 0))
            {
                //Create a transform to scale the gridlines and interval values.
                Media.Transform transform =
                    new ScaleTransform(plotBounds.Width/(XScaleHigh - XScaleLow),
                                       plotBounds.Height/(YScaleHigh - YScaleLow));

                // Both grid visuals share one scale-only transform and pass an offset of 0, so
                // grid lines start at the plot edge.
                _drawingVisuals.Add(new GridLineDrawingVisual(
                    plotBounds, GridLineColor, VerticalLineStyle,
                    VerticalLineWidth, VerticalLineInterval, 0,
                    GridLineOrientation.Vertical, transform));

                _drawingVisuals.Add(new GridLineDrawingVisual(
                    plotBounds, GridLineColor, HorizontalLineStyle,
                    HorizontalLineWidth, HorizontalLineInterval, 0,
                    GridLineOrientation.Horizontal, transform));
            }

            if (Data != null)
            {
                foreach (DataSeriesViewModel dataSeriesViewModel in Data)
                {
                    // Each series gets its own transform, and series are added even when the grid
                    // lines were skipped for an empty range.
                    _drawingVisuals.Add(new DataSeriesDrawingVisual(plotBounds,
                                                                   dataSeriesViewModel,
                                                                   GetDrawingTransform(plotBounds)));
                }
            }

            // Children are registered only after the full list is built, in the same order WPF
            // will query them.
            foreach (var drawingVisual in _drawingVisuals)
            {
                AddVisualChild(drawingVisual);
                AddLogicalChild(drawingVisual);
            }
        }

        /// <summary>
        /// WPF asks for the count and then calls GetVisualChild for each index, so both must
        /// reflect _drawingVisuals.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return _drawingVisuals.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Indices outside the list throw rather than return null.
            if (index < 0 || index >= _drawingVisuals.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _drawingVisuals[index];
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Any size change, including the first layout pass, triggers a rebuild.
        /// </summary>
        private void PlotSurface_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PopulateDrawingVisuals();
        }
        #endregion

    }
}
