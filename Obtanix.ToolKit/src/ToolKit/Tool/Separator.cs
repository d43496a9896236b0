/*
 * Draws a one-pixel divider line that the user cannot focus. Orientation picks horizontal or
 * vertical, LineColor picks the colour, and either setter invalidates the control so OnPaint draws
 * the line again at the centre of the current size.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A one-pixel line through the middle of the control, horizontal or vertical, drawn in
    /// LineColor; it divides the groups of a form.
    /// </summary>
    public class Separator : Control
    {
        public enum Directions
        {
            Horizontal,
            Vertical
        }

        private Directions _orientation = Directions.Horizontal;
        private Color _lineColor = SystemColors.ControlDark;

        public Separator()
        {
            // Not selectable, so tabbing and clicks pass over the separator to the real inputs of
            // the form.
            SetStyle(ControlStyles.Selectable, false);
            // ResizeRedraw repaints on every resize so the line stays centred; painting only in
            // WM_PAINT into a double buffer avoids flicker.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        [DefaultValue(Directions.Horizontal)]
        public Directions Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                Invalidate();
            }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var pen = new Pen(_lineColor))
            {
                if (_orientation == Directions.Vertical)
                {
                    // Integer division: a width of 7 puts the line at x = 3.
                    int x = Width / 2;
                    e.Graphics.DrawLine(pen, x, 0, x, Height);
                }
                else
                {
                    int y = Height / 2;
                    e.Graphics.DrawLine(pen, 0, y, Width, y);
                }
            }
            // Called after the line is drawn, so Paint event handlers draw over it.
            base.OnPaint(e);
        }
    }
}
