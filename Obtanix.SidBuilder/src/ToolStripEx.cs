/*
 * Tool strip that can act on the click that activates its window. When ClickThrough is on and the
 * default WM_MOUSEACTIVATE handling would activate the window and discard the click, the result
 * becomes plain activation, so the first click on an inactive window also reaches the tool strip
 * item.
 */
using System.Security.Permissions;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    public class ToolStripEx : ToolStrip
    {
        private bool _clickThrough = true;
        public bool ClickThrough { get { return _clickThrough; } set { _clickThrough = value; } }
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, because its result is what gets checked and replaced.
            base.WndProc(ref m);
            if (_clickThrough && m.Msg == NativeConstants.WM_MOUSEACTIVATE && m.Result == (System.IntPtr)NativeConstants.MA_ACTIVATEANDEAT)
                m.Result = (System.IntPtr)NativeConstants.MA_ACTIVATE;
        }
    }

    internal sealed class NativeConstants
    {
        internal const uint WM_MOUSEACTIVATE = 0x0021;
        internal const uint MA_ACTIVATE = 1;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_NOACTIVATE = 3;
        internal const uint MA_NOACTIVATEANDEAT = 4;

        private NativeConstants()
        {
        }
    }
}
