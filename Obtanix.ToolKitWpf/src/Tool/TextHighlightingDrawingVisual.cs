/*
 * Renders text centered on a point as TextDrawingVisual does, and also marks each regex match with
 * a background rectangle and a separate foreground brush. Drawing happens once in the constructor,
 * and a null or empty match collection yields plain text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class TextHighlightingDrawingVisual : DrawingVisual
    {
        private readonly Point _centerPosition;
        private readonly Color _color;
        private readonly FontFamily _fontFamily;
        private readonly string _text;
        private readonly MatchCollection _highlightedText;
        private readonly Brush _highlightBackground;
        private readonly Brush _highlightForeground;

        public TextHighlightingDrawingVisual(Point centerPosition, Color color, FontFamily fontFamily, string text, MatchCollection highlightedText, Brush highlightBackground, Brush highlightForeground)
        {
            _centerPosition = centerPosition;
            _color = color;
            _fontFamily = fontFamily;
            _text = text;
            _highlightedText = highlightedText;
            _highlightBackground = highlightBackground;
            _highlightForeground = highlightForeground;
            DrawText();
        }

        private void DrawText()
        {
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

                var xy = new Point(_centerPosition.X - formatted.Width / 2, _centerPosition.Y - formatted.Height / 2);

                // Each match's Index and Length are used as character positions in _text, so the
                // matches must come from the same string. SetForegroundBrush throws
                // ArgumentOutOfRangeException for a range outside the text.
                if (_highlightedText != null && _highlightedText.Count > 0)
                {
                    foreach (Match match in _highlightedText)
                    {
                        formatted.SetForegroundBrush(_highlightForeground, match.Index, match.Length);
                        // The highlight geometry is built at origin (0, 0) and then shifted by the
                        // text's drawing position, so each rectangle lines up with the text drawn
                        // at xy.
                        var rect = formatted.BuildHighlightGeometry(new Point(0, 0), match.Index, match.Length).Bounds;
                        rect.Offset(xy.X, xy.Y);
                        // The rectangles are drawn before the text, so the text appears on top of
                        // its highlight.
                        dc.DrawRectangle(_highlightBackground, null, rect);
                    }
                }
                dc.DrawText(formatted, xy);
            }
        }
    }
}
