/*
 * Renders numeric axis labels into a DrawingVisual once, when the visual is constructed. The
 * constructor stores the layout and scale values, then calls DrawLabels. DrawLabels maps the
 * interval and offset through the transform into pixel spacing and then draws along one
 * orientation. Each orientation path first picks one font size for all labels: GetWidestScaleValue
 * measures every label at a trial size of 400, and GetAppropriateFontSize scales that size so the
 * widest label fits one interval cell. The _fontSize field is shared mutable state that every
 * GetFormattedText call reads, so the order must stay measure, then fit, then draw.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class MarkerLabelsDrawingVisual : DrawingVisual
    {
        /// <summary>
        /// Horizontal space reserved on each side of a label while fitting the font size;
        /// GetAppropriateFontSize adds it twice to the measured text width.
        /// </summary>
        private const int LabelPadding = 50;
        // Minimum and maximum font size for axes labels.
        private const float SmallestFontSize = 1;
        private const float LargestFontSize = 2000;

        private readonly Rect _bounds;
        private readonly Color _color;
        private readonly Typeface _typeface;
        // Based on the scale, we can't have same font size at the different positions.
        private double _fontSize = 12.0d;

        /// <summary>
        /// Spacing and first-label offset in data units; the transform turns them into pixels, and
        /// _interval also steps the label values upward from _scaleLow.
        /// </summary>
        private readonly double _interval;
        private readonly double _intervalOffset;
        private readonly double _scaleLow;
        private readonly double _scaleHigh;
        private readonly NumberFormat _numberFormat;
        private readonly AxisOrientation _orientation;
        /// <summary>
        /// Applied to points built from the interval or the offset; the X result is used for
        /// horizontal axes and the Y result for vertical ones.
        /// </summary>
        private readonly Transform _transform;

        public MarkerLabelsDrawingVisual(Rect bounds, Color color, Typeface typeFace, double fontSize,
            double interval, double intervalOffset, double scaleLow,
            double scaleHigh, NumberFormat numberFormat, AxisOrientation orientation, Transform transform)
        {
            _bounds = bounds;
            _color = color;
            _typeface = typeFace;
            _fontSize = fontSize;

            _interval = interval;
            _intervalOffset = intervalOffset;
            _scaleLow = scaleLow;
            _scaleHigh = scaleHigh;
            _numberFormat = numberFormat;
            _orientation = orientation;
            _transform = transform;

            // Labels are drawn only here, so showing different values or bounds takes a new
            // instance.
            DrawLabels();
        }

        /// <summary>
        /// Formats the value with the NumberFormat's string form as a .NET numeric format string
        /// under the current culture. Label text, and so its measured width, therefore follows the
        /// user's locale, and the visual's DPI supplies PixelsPerDip.
        /// </summary>
        internal static FormattedText GetFormattedText(Visual visual, double value, NumberFormat numberFormat, Typeface typeface, double fontSize, Color color)
        {
            return new FormattedText(value.ToString(numberFormat.ToString()),
                                            CultureInfo.CurrentCulture,
                                            FlowDirection.LeftToRight,
                                            typeface,
                                            fontSize,
                                            new SolidColorBrush(color),
                                            VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        }

        private FormattedText GetFormattedText(double value)
        {
            var formattedText = GetFormattedText(this, value, _numberFormat, _typeface, _fontSize, _color);
            // Horizontal labels are centred on their x position. Vertical labels are
            // right-aligned, so text drawn at a point ends at that x and extends to the left of
            // it.
            if (_orientation == AxisOrientation.Horizontal)
            {
                formattedText.TextAlignment = TextAlignment.Center;
            }
            else
            {
                formattedText.TextAlignment = TextAlignment.Right;
            }

            return formattedText;
        }

        private void DrawLabels()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                // Both coordinates get the same value, so one Transform call yields the pixel
                // spacing for either axis.
                var transformedIntervalPoint = _transform.Transform(new Point(_interval, _interval));
                var transformedIntervalOffset = _transform.Transform(new Point(_intervalOffset, _intervalOffset));
                if (_orientation == AxisOrientation.Horizontal)
                {
                    DrawHorizontalLabels(drawingContext, transformedIntervalPoint, transformedIntervalOffset);
                }
                else
                {
                    DrawVerticalLabels(drawingContext, transformedIntervalPoint, transformedIntervalOffset);
                }
            }
        }

        /// <summary>
        /// Returns the label value whose text is widest, comparing _scaleHigh, _scaleLow and each
        /// interior value _interval*i+_scaleLow for i from 1 to divisionsCount-1; on a tie the
        /// earlier value is kept. For example, with scale 0..100, interval 25 and 4 divisions, the
        /// candidates are 100, 0, 25, 50 and 75, and "100" wins.
        /// </summary>
        private double GetWidestScaleValue(int divisionsCount)
        {
            double widestScaleValue = _scaleHigh;
            // This side effect is required: GetAppropriateFontSize multiplies _fontSize by a fit
            // ratio measured at this same baseline size.
            _fontSize = 400;
            double scaleValueWidth = GetFormattedText(_scaleHigh).Width;
            double scaleLowWidth = GetFormattedText(_scaleLow).Width;
            if (scaleLowWidth > scaleValueWidth)
            {
                widestScaleValue = _scaleLow;
                scaleValueWidth = scaleLowWidth;
            }
            
            for (int i = 1; i < divisionsCount; ++i)
            {
                double scaleValue = _interval * i + _scaleLow;
                double valueWidth = GetFormattedText(scaleValue).Width;
                if (valueWidth > scaleValueWidth)
                {
                    widestScaleValue = scaleValue;
                    scaleValueWidth = valueWidth;
                }
            }

            return widestScaleValue;
        }

        /// <summary>
        /// Scales the current _fontSize by how much the text must shrink or grow to fit layoutSize,
        /// then clamps the result. For example, text measured 500 high and 600 wide at size 400 in
        /// a 150x30 cell gives a height ratio of 0.06 and a width ratio of 150/700, about 0.21. The
        /// smaller ratio is used, so the font size is 24.
        /// </summary>
        private double GetAppropriateFontSize(float minFontSize, float maxFontSize, Size layoutSize, double value)
        {
            if (maxFontSize <= minFontSize)
            {
                return minFontSize;
            }

            FormattedText formattedText = GetFormattedText(value);
            double scaleToFitHeight = layoutSize.Height / formattedText.Height;
            // We are putting a padding of 50 on each side, we have to substract total value of padding i.e. 100.
            double scaleToFitWidth = layoutSize.Width / (formattedText.Width + LabelPadding * 2);
            // The smaller ratio makes the label fit both dimensions at once.
            double scaleToFit = Math.Min(scaleToFitHeight, scaleToFitWidth);
            double appropriateFontSize = _fontSize*scaleToFit;

            // Comparisons with NaN are false, so a NaN size passes through this clamp unchanged,
            // and the callers check for it.
            if (appropriateFontSize < minFontSize)
            {
                appropriateFontSize = minFontSize;
            }
            else if (appropriateFontSize > maxFontSize)
            {
                appropriateFontSize = maxFontSize;
            }

            return appropriateFontSize;
        }

        private void DrawHorizontalLabels(DrawingContext drawingContext, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            // Number of interval cells across the width, rounded up. For example, a width of 400
            // with 90-pixel spacing gives 5 cells, so interior labels are drawn for i = 1..4.
            int divisions = (int)Math.Ceiling(_bounds.Width / transformedIntervalPoint.X);
            double widestScaleValue = GetWidestScaleValue(divisions);
            // A label's layout cell is one pixel interval wide and the full bounds tall.
            _fontSize = GetAppropriateFontSize(SmallestFontSize, LargestFontSize,
                    new Size(transformedIntervalPoint.X, _bounds.Height), widestScaleValue);

            // With a NaN size, no label at all is drawn.
            if (Double.IsNaN(_fontSize))
            {
                return;
            }

            FormattedText formattedLableText = GetFormattedText(_scaleLow);
            // The end labels are drawn even when the interval is not positive, centred on the left
            // and right corners.
            drawingContext.DrawText(formattedLableText, _bounds.TopLeft);

            formattedLableText = GetFormattedText(_scaleHigh);
            drawingContext.DrawText(formattedLableText, _bounds.TopRight);

            // A zero or negative interval leaves only the two end labels.
            if (_interval <= 0)
            {
                return;
            }

            //For Each Value in .Interval
            //Exclude last item because it would be outside the plot.
            double horizontalPoint = 0;
            for (int i = 1; i < divisions; ++i)
            {
                horizontalPoint = _bounds.Left + transformedIntervalPoint.X*i + transformedIntervalOffset.X;
                double scaleValue = _interval*i + _scaleLow;
                FormattedText labelText = GetFormattedText(scaleValue);
                // Skips a label in the last interval before the right edge when its right half
                // would overlap the left half of the high label, which formattedLableText still
                // holds at this point.
                if (_bounds.Right - horizontalPoint < transformedIntervalPoint.X &&
                    horizontalPoint + labelText.Width/2 > _bounds.Right - formattedLableText.Width/2)
                {
                    continue;
                }

                drawingContext.DrawText(labelText, new Point(horizontalPoint, _bounds.Top));
            }
        }

        private void DrawVerticalLabels(DrawingContext drawingContext, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            // Same cell count as the horizontal case, along the height using the Y spacing.
            int divisions = (int)Math.Ceiling(_bounds.Height / transformedIntervalPoint.Y);
            double widestScaleValue = GetWidestScaleValue(divisions);
            _fontSize = GetAppropriateFontSize(SmallestFontSize, LargestFontSize, 
                    new Size(_bounds.Width, transformedIntervalPoint.Y), widestScaleValue);

            if (Double.IsNaN(_fontSize))
            {
                return;
            }

            FormattedText formattedLableText = GetFormattedText(_scaleLow);
            // The low label ends at the right edge and is centred vertically on the bottom edge.
            drawingContext.DrawText(formattedLableText,
                                    new Point(_bounds.Right,
                                              _bounds.Bottom - formattedLableText.Height / 2));
            
            FormattedText topLabelText =  GetFormattedText(_scaleHigh);
            // The high label is centred on the top edge, offset by the low label's height; both
            // use the same font size.
            drawingContext.DrawText(topLabelText,
                                    new Point(_bounds.Right,
                                        _bounds.Top - formattedLableText.Height/2));

            if (_interval <= 0)
            {
                return;
            }
            
            //For Each Value in .Interval
            //Exclude last item because it would be outside the plot.
            double verticalPoint = 0.0;
            for (int i = 1; i < divisions; ++i)
            {
                // Counts upward from the bottom because WPF y values grow downward.
                verticalPoint = _bounds.Bottom - transformedIntervalPoint.Y*i - transformedIntervalOffset.Y;
                double scaleValue = _interval*i + _scaleLow;
                formattedLableText = GetFormattedText(scaleValue);
                // Skips a label that falls within one pixel interval of the top, measured as
                // _bounds.Top + verticalPoint, when its upper half would reach the lower half of
                // the high label.
                if (_bounds.Top + verticalPoint < transformedIntervalPoint.Y &&
                    verticalPoint - formattedLableText.Height/2 < _bounds.Top + topLabelText.Height/2)
                {
                    continue;
                }

                // Shifting up by half the text height centres the label on its grid position.
                verticalPoint -= formattedLableText.Height/2;
                drawingContext.DrawText(formattedLableText,
                                        new Point(_bounds.Right, verticalPoint));
            }
        }
    }
}
