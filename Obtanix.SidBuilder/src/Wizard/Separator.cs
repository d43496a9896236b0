/*
 * Paints a two-pixel etched line, dark over light, centred vertically. The control takes no focus
 * and repaints whole on every resize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Wizard
{
    /// <summary>
    /// An etched horizontal line across the wizard, above its buttons.
    /// </summary>
    public class Separator : Control
    {
        public Separator()
        {
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // For a height of 10, y is 4, so the lines fall on rows 4 and 5.
            int y = (Height - 2) / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, Width, y);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, y + 1, Width, y + 1);
            base.OnPaint(e);
        }
    }
}
