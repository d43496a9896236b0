using System.Windows.Forms;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// Listens to the messages of the window that holds a FixedWindowsFormsHost: when that window
    /// is sized or moved, the hosted WinForms control is repainted with it (a hosted control is
    /// otherwise left showing stale pixels until it is repainted for its own reasons). It lets go
    /// of the window when the window is destroyed.
    /// </summary>
    internal class FixedNativeWindow : NativeWindow
    {
        private const int WM_DESTROY = 0x0002;
        private const int WM_SIZE = 0x0005;
        private const int WM_WINDOWPOSCHANGED = 0x0047;

        private readonly FixedWindowsFormsHost _host;

        public FixedNativeWindow(FixedWindowsFormsHost host)
        {
            _host = host;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            switch (m.Msg)
            {
                case WM_SIZE:
                case WM_WINDOWPOSCHANGED:
                    _host.Child?.Invalidate(true);
                    break;
                case WM_DESTROY:
                    ReleaseHandle();
                    break;
            }
        }
    }
}
