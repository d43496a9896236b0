using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A ListView that paints through a back buffer, so owner-drawn rows do not flicker while the
    /// list is hot-tracked or refilled.
    /// </summary>
    public class DoubleBufferedListview : ListView
    {
        public DoubleBufferedListview()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            DoubleBuffered = true;
        }
    }
}
