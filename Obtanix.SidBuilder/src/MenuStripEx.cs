/*
 * While ClickThrough is on (the default), one click on an inactive window's menu strip both
 * activates the window and reaches the menu.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
	public class MenuStripEx : MenuStrip
	{
        public bool ClickThrough
        {
            get { return _clickThrough; }
            set { _clickThrough = value; }
        }
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Checked after the default handler, so only its activate-and-discard answer is
            // changed.
            if (_clickThrough && m.Msg == NativeConstants.WM_MOUSEACTIVATE && m.Result == (IntPtr)NativeConstants.MA_ACTIVATEANDEAT)
                m.Result = (IntPtr)NativeConstants.MA_ACTIVATE;
        }

        private bool _clickThrough = true;
    }
}
