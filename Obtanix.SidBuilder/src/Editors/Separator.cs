using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Editors
{
    /// <summary>
    /// An etched line through the middle of the control, horizontal or vertical.
    /// </summary>
    public class Separator : Control
    {
        public enum Directions
        {
            Horizontal,
            Vertical
        }

        private Directions _orientation = Directions.Horizontal;

        public Separator()
        {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public Directions Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_orientation == Directions.Vertical)
            {
                int x = (Width - 2) / 2;
                e.Graphics.DrawLine(SystemPens.ControlDark, x, 0, x, Height);
                e.Graphics.DrawLine(SystemPens.ControlLightLight, x + 1, 0, x + 1, Height);
            }
            else
            {
                int y = (Height - 2) / 2;
                e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, Width, y);
                e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, y + 1, Width, y + 1);
            }
            base.OnPaint(e);
        }
    }
}
