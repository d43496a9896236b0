using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A MenuStrip that, with ClickThrough, acts on the click that activates its window instead of
    /// spending that click on the activation.
    /// </summary>
    public class MenuStripEx : MenuStrip
    {
        [DefaultValue(false)]
        public bool ClickThrough { get; set; }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (ClickThrough && m.Msg == ToolStripEx.WM_MOUSEACTIVATE && m.Result == (IntPtr)ToolStripEx.MA_ACTIVATEANDEAT)
            {
                m.Result = (IntPtr)ToolStripEx.MA_ACTIVATE;
            }
        }
    }
}
