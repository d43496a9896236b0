using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A ToolStrip that, with ClickThrough, acts on the click that activates its window instead of
    /// spending that click on the activation.
    /// </summary>
    public class ToolStripEx : ToolStrip
    {
        internal const int WM_MOUSEACTIVATE = 0x21;
        internal const int MA_ACTIVATE = 1;
        internal const int MA_ACTIVATEANDEAT = 2;

        [DefaultValue(false)]
        public bool ClickThrough { get; set; }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (ClickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
            {
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }
}
