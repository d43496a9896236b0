/*
 * Renders one line of text centered on a given point into a DrawingVisual, using the invariant
 * culture, left-to-right flow and the default font size from SerializableFontSize. All inputs are
 * readonly, and the content is drawn once from the constructor.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class TextDrawingVisual : DrawingVisual
    {
        private readonly Point _centerPosition;
        private readonly Color _color;
        private readonly FontFamily _fontFamily;
        private readonly string _text;

        public TextDrawingVisual(Point centerPosition, Color color, FontFamily fontFamily, string text)
        {
            _centerPosition = centerPosition;
            _color = color;
            _fontFamily = fontFamily;
            _text = text;

            DrawText();
        }

        private void DrawText()
        {
            // Null, empty or whitespace text returns before RenderOpen, leaving the visual with no
            // content.
            if (string.IsNullOrWhiteSpace(_text))
                return;

            using (DrawingContext dc = RenderOpen())
            {
                var formatted = new FormattedText(
                    _text,
                    CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(_fontFamily.ToString()),
                    SerializableFontSize.DefaultFontSizeDIP(),
                     new SolidColorBrush(_color), VisualTreeHelper.GetDpi(this).PixelsPerDip);

                // Centering subtracts half the measured size, so text 40 wide and 16 high centered
                // at (60, 60) is drawn from (40, 52).
                var xy = new Point(_centerPosition.X - formatted.Width / 2, _centerPosition.Y - formatted.Height / 2);
                dc.DrawText(formatted, xy);
            }
        }
    }
}
