/*
 * Draws a panel as a filled, bordered box with one line of centred text. Each property setter
 * stores its value and calls Invalidate, and OnPaint then draws the fill, the border and the text
 * in that order, so the border and text sit on top of the fill.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A filled rectangle with a border and a centred text; it can hold child controls. With
    /// GradientFill the fill fades from FillColor at the top to a lighter tone at the bottom.
    /// </summary>
    public class RectangleControl : Panel
    {
        private Color _fillColor = SystemColors.Control;
        private Color _borderColor = SystemColors.ControlDark;
        private Color _textColor = SystemColors.ControlText;
        private string _textString = string.Empty;
        private bool _gradientFill;

        public RectangleControl()
        {
            // UserPaint with AllPaintingInWmPaint leaves all drawing to OnPaint, and
            // OptimizedDoubleBuffer draws it off screen first. ResizeRedraw repaints the whole box
            // on every resize, so the border follows the new edges.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        public Color FillColor
        {
            get { return _fillColor; }
            set { _fillColor = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set { _textColor = value; Invalidate(); }
        }

        public string TextString
        {
            get { return _textString; }
            // Null is stored as an empty string, so OnPaint can read Length without checking for
            // null.
            set { _textString = value ?? string.Empty; Invalidate(); }
        }

        [DefaultValue(false)]
        public bool GradientFill
        {
            get { return _gradientFill; }
            set { _gradientFill = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // One pixel comes off the width and height because DrawRectangle with a one-pixel pen
            // also covers Right and Bottom. A 100 by 30 control gets a 99 by 29 rectangle, which
            // puts the border on its last column and row.
            Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            // A control 1 pixel or less wide or high gives an empty rectangle, and nothing is
            // drawn.
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            // A transparent fill colour skips the gradient and takes the solid brush instead.
            if (_gradientFill && _fillColor != Color.Transparent)
            {
                // The brush spans exactly the drawn rectangle, so the top row is FillColor and the
                // bottom row is ControlPaint.Light of it.
                using (var brush = new LinearGradientBrush(bounds, _fillColor, ControlPaint.Light(_fillColor), LinearGradientMode.Vertical))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }
            else
            {
                using (var brush = new SolidBrush(_fillColor))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }

            if (_borderColor != Color.Transparent)
            {
                using (var pen = new Pen(_borderColor))
                {
                    e.Graphics.DrawRectangle(pen, bounds);
                }
            }

            if (_textString.Length > 0)
            {
                // Text too long for the box is cut off with an ellipsis. It is drawn in the
                // control's Font inside the same rectangle as the border.
                TextRenderer.DrawText(e.Graphics, _textString, Font, bounds, _textColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
