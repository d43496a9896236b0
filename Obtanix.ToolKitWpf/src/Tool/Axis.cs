/*
 * Draws a value scale as a set of child drawing visuals: an optional axis line, tick marks and
 * number labels. Every property change and every size change calls PopulateDrawingVisuals, which
 * rebuilds all visuals from scratch. That rebuild unregisters the old children, computes the
 * drawing area from the actual size and trims ScalePadding off both ends along the axis. It then
 * builds a transform from scale units to pixels and registers each new visual. The _drawingVisuals
 * list is the shared state behind VisualChildrenCount and GetVisualChild, so it must always hold
 * exactly the registered children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// An axis with tick marks and labels.
    /// </summary>
    internal class Axis : FrameworkElement
    {
        #region Constants
        /// <summary>
        /// Extra pixels added to MarkerLength when reserving the strip that keeps labels clear of
        /// the tick marks in AddMarkerLabels.
        /// </summary>
        private const int LabelPadding = 3;
        #endregion

        #region Member Variables
        /// <summary>
        /// Backs VisualChildrenCount and GetVisualChild; list order is the child index order, and
        /// the whole list is replaced on every rebuild.
        /// </summary>
        private List<DrawingVisual> _drawingVisuals = new List<DrawingVisual>();
        #endregion

        #region Constructors
        public Axis()
        {
            // The drawing area is taken from ActualWidth and ActualHeight, so any resize must
            // rebuild every visual.
            this.SizeChanged += new SizeChangedEventHandler(Axis_SizeChanged);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Populates the child drawing visuals.
        /// </summary>
        private void PopulateDrawingVisuals()
        {
            // Runs before the size check, so an axis collapsed to zero size drops its old visuals
            // instead of leaving them on screen.
            ClearExistingVisuals();

            // Local coordinates with the origin at the element's top-left corner.
            var bounds = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            // Properties set before the first layout reach this point with a zero size and draw
            // nothing; the SizeChanged raised by layout then builds the visuals.
            if (bounds.IsEmpty || bounds.Width == 0 || bounds.Height == 0)
            {
                return;
            }

            // Draw the axis line if it is visible.
            if (this.ShowAxisLine)
            {
                // Uses the unpadded bounds, so the axis line spans the whole control while ticks
                // and labels stay inside the padding.
                _drawingVisuals.Add(new AxisLineDrawingVisual(bounds, this.Color, this.Orientation));
            }

            // Remove the scale padding so that ticks and labels can only be drawn between ScaleLow and ScaleHigh.
            if (this.Orientation == AxisOrientation.Horizontal)
            {
                // A negative inflate trims ScalePadding from each end: width 200 with padding 10
                // becomes X 10, width 180. Padding above half the size makes the Rect Empty, which
                // AddMarkerLabels checks for.
                bounds.Inflate(-this.ScalePadding, 0);       
            }
            else
            {
                bounds.Inflate(0, -this.ScalePadding);
            }

            // Pixels per scale unit, computed for both dimensions from the same range. Example:
            // padded width 180, ScaleLow 0, ScaleHigh 90 gives ScaleX 2, so an Interval of 10
            // spans 20 pixels.
            var scaleTransform = new ScaleTransform(
                bounds.Width / (this.ScaleHigh - this.ScaleLow),
                bounds.Height / (this.ScaleHigh - this.ScaleLow));

            // Tick marks get the padded bounds, an offset of 0.0, and the same transform as the
            // labels so that both line up.
            _drawingVisuals.Add(new TickMarksDrawingVisual(bounds, this.Color, this.MarkerThickness, this.Interval, 0.0, this.MarkerLength, this.Orientation, scaleTransform));

            // Labels are appended after the ticks, so they come later in child order than the line
            // and the ticks.
            AddMarkerLabels(bounds, scaleTransform);

            // Registration waits until the list is complete; GetVisualChild then serves these same
            // objects by index.
            foreach (var drawingVisual in _drawingVisuals)
            {
                // Register this drawing visual.
                this.AddVisualChild(drawingVisual);
                // Enable event bubbling for this visual.
                this.AddLogicalChild(drawingVisual);
            }

          }

        /// <summary>
        /// Adds the marker labels.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="scaleTransform">The scale transform.</param>
        private void AddMarkerLabels(Rect bounds, Transform scaleTransform)
        {
            // The padded bounds may already be Empty when ScalePadding exceeds half the size.
            if (bounds.IsEmpty)
            {
                return;
            }

            // Constrain the bounds region that the marker labels will be drawn on to ensure that
            // they do not overlap the marker or the other side of the axis.
            if (this.Orientation == AxisOrientation.Horizontal)
            {
                // Inflate then Offset by the same half amount moves only the top edge down by the
                // full amount. With MarkerLength 7 and LabelPadding 3, the top moves from 0 to 10,
                // the height shrinks by 10 and the bottom stays where it was.
                bounds.Inflate(0, -(this.MarkerLength + LabelPadding) / 2.0);
                // A strip shorter than MarkerLength plus LabelPadding becomes Empty after the
                // inflate, and no labels are drawn.
                if (bounds.IsEmpty)
                {
                    return;
                }

                // This completes the shift, so the reserved strip sits along the top edge, where
                // the horizontal axis line is drawn.
                bounds.Offset(0, (this.MarkerLength + LabelPadding) / 2.0);
            }
            else
            {
                // For a vertical axis the same two steps keep the left edge and pull the right
                // edge in by MarkerLength plus LabelPadding. This keeps labels off the right edge,
                // where the vertical axis line is drawn.
                bounds.Inflate(-(this.MarkerLength + LabelPadding) / 2.0, 0);
                if (bounds.IsEmpty)
                {
                    return;
                }

                bounds.Offset(-(this.MarkerLength + LabelPadding) / 2.0, 0);
            }

            // The labels receive ScaleLow and ScaleHigh for the values they print, and the scale
            // transform to place them along the axis.
            var labelsDrawingVisual = new MarkerLabelsDrawingVisual(
                bounds,
                this.Color,
                this.Typeface,
                this.FontSize,
                this.Interval,
                0.0,
                this.ScaleLow,
                this.ScaleHigh,
                this.NumberFormat,
                this.Orientation,
                scaleTransform);

            // Only queued here; PopulateDrawingVisuals registers it together with the other
            // visuals.
            _drawingVisuals.Add(labelsDrawingVisual);
        }

        /// <summary>
        /// Clears any existing visual children.
        /// </summary> 
        private void ClearExistingVisuals()
        {
            // Each child is unregistered before the list is emptied, or the element would keep
            // children that are no longer in the list.
            foreach (var drawingVisual in _drawingVisuals)
            {
                this.RemoveVisualChild(drawingVisual);
                this.RemoveLogicalChild(drawingVisual);
            }

            // Cleared after the loop because the loop reads this list.
            _drawingVisuals.Clear();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Like every property below, a change triggers a full rebuild of all visuals. No default
        /// is given, so Interval starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double), typeof(Axis), new UIPropertyMetadata(OnIntervalChanged));
        public double Interval
        {
            get { return (double)this.GetValue(Axis.IntervalProperty); }
            set { this.SetValue(Axis.IntervalProperty, value); }
        }
        static void OnIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// ScaleHigh and ScaleLow share one callback and both start at 0.0; the labels get both
        /// values and their difference sets the pixel scale.
        /// </summary>
        public static readonly DependencyProperty ScaleHighProperty = DependencyProperty.Register("ScaleHigh", typeof(double), typeof(Axis), new UIPropertyMetadata(OnScaleChanged));
        public double ScaleHigh
        {
            get { return (double)this.GetValue(Axis.ScaleHighProperty); }
            set { this.SetValue(Axis.ScaleHighProperty, value); }
        }

        public static readonly DependencyProperty ScaleLowProperty = DependencyProperty.Register("ScaleLow", typeof(double), typeof(Axis), new UIPropertyMetadata(OnScaleChanged));
        public double ScaleLow
        {
            get { return (double)this.GetValue(Axis.ScaleLowProperty); }
            set { this.SetValue(Axis.ScaleLowProperty, value); }
        }
        static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// Pixels trimmed from each end along the axis direction only; it starts at 0.0.
        /// </summary>
        public static readonly DependencyProperty ScalePaddingProperty = DependencyProperty.Register("ScalePadding", typeof(double), typeof(Axis), new UIPropertyMetadata(OnScalePaddingChanged));
        public double ScalePadding
        {
            get { return (double)this.GetValue(Axis.ScalePaddingProperty); }
            set { this.SetValue(Axis.ScalePaddingProperty, value); }
        }
        static void OnScalePaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// One color for the line, the tick marks and the labels; it defaults to white.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(Axis), new UIPropertyMetadata(Colors.White, OnColorChanged));
        public Color Color
        {
            get { return (Color)this.GetValue(Axis.ColorProperty); }
            set { this.SetValue(Axis.ColorProperty, value); }
        }
        static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// The tick length, which also sets the label inset together with LabelPadding; it defaults
        /// to 7.
        /// </summary>
        public static readonly DependencyProperty MarkerLengthProperty = DependencyProperty.Register("MarkerLength", typeof(double), typeof(Axis), new UIPropertyMetadata(7.0, OnMarkerLengthChanged));
        public double MarkerLength
        {
            get { return (double)this.GetValue(Axis.MarkerLengthProperty); }
            set { this.SetValue(Axis.MarkerLengthProperty, value); }
        }
        static void OnMarkerLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// Chooses which dimension loses ScalePadding and which edge the label strip moves away
        /// from; it defaults to Horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(AxisOrientation), typeof(Axis), new UIPropertyMetadata(AxisOrientation.Horizontal, OnOrientationChanged));
        public AxisOrientation Orientation
        {
            get { return (AxisOrientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }
        static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// Stroke thickness passed to the tick marks; it defaults to 1.0.
        /// </summary>
        public static readonly DependencyProperty MarkerThicknessProperty = DependencyProperty.Register("MarkerThickness", typeof(double), typeof(Axis), new UIPropertyMetadata(1.0, OnMarkerThicknessChanged));
        public double MarkerThickness
        {
            get { return (double)this.GetValue(Axis.MarkerThicknessProperty); }
            set { this.SetValue(Axis.MarkerThicknessProperty, value); }
        }
        static void OnMarkerThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// Label text size, defaulting to 10.0.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Axis), new UIPropertyMetadata(10.0, OnFontSizeChanged));
        public double FontSize
        {
            get { return (double)this.GetValue(Axis.FontSizeProperty); }
            set { this.SetValue(Axis.FontSizeProperty, value); }
        }
        static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// Passed to the labels to format their numbers; it starts as the enum's default value.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty = DependencyProperty.Register("NumberFormat", typeof(NumberFormat), typeof(Axis), new UIPropertyMetadata(default(NumberFormat), OnNumberFormatChanged));
        public NumberFormat NumberFormat
        {
            get { return (NumberFormat)this.GetValue(Axis.NumberFormatProperty); }
            set { this.SetValue(Axis.NumberFormatProperty, value); }
        }
        static void OnNumberFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// It defaults to false, so no axis line is drawn unless this is set.
        /// </summary>
        public static readonly DependencyProperty ShowAxisLineProperty = DependencyProperty.Register("ShowAxisLine", typeof(bool), typeof(Axis), new UIPropertyMetadata(false, OnShowAxisLineChanged));
        public bool ShowAxisLine
        {
            get { return (bool)this.GetValue(Axis.ShowAxisLineProperty); }
            set { this.SetValue(Axis.ShowAxisLineProperty, value); }
        }
        static void OnShowAxisLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).PopulateDrawingVisuals();
        }

        /// <summary>
        /// Gets the number of drawn visuals.
        /// </summary>
        protected override int VisualChildrenCount
        {
            // Must stay equal to the list length, since WPF enumerates children with indexes 0 to
            // Count - 1.
            get { return _drawingVisuals.Count; }
        }

        /// <summary>
        /// Gets the drawn typeface.
        /// </summary>
        private Typeface Typeface
        {
            get
            {
                // A new Typeface object is built on each read, using the default font family with
                // normal style, weight and stretch.
                return new Typeface(new FontFamily(), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Gets the visual child.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        protected override Visual GetVisualChild(int index)
        {
            // Indexes outside the list are rejected, because WPF only asks for indexes below
            // VisualChildrenCount.
            if (index < 0 || index >= _drawingVisuals.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _drawingVisuals[index];
        }

        /// <summary>
        /// Handles the SizeChanged event of the Axis control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        void Axis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Covers resizes, including the first layout pass.
            PopulateDrawingVisuals();
        }
        #endregion
    }
}
