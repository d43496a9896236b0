using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// A horizontal line of LineColor through the middle of the control.
    /// </summary>
    public class Separator : Control
    {
        private Color _lineColor = SystemColors.ControlDark;

        public Separator()
        {
            // The separator never takes focus, and ResizeRedraw repaints it on every resize so the
            // line stays centred.
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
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
                // Integer division: a control 5 pixels high draws the line at y = 2.
                e.Graphics.DrawLine(pen, 0, Height / 2, Width, Height / 2);
            }
            base.OnPaint(e);
        }
    }
}
