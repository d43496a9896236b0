using System;
using System.Runtime.InteropServices;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// Switches the DPI awareness of the calling thread, e.g. so that common dialogs are shown
    /// system aware, and back. Windows versions without per-thread DPI awareness leave the thread
    /// as it is.
    /// </summary>
    public static class DpiHelper
    {
        /// <summary>
        /// The DPI awareness contexts of Windows, with the values of their pseudo handles.
        /// </summary>
        public enum DPI_AWARENESS_CONTEXT
        {
            DPI_AWARENESS_CONTEXT_UNAWARE = -1,
            DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = -2,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = -3,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4,
            DPI_AWARENESS_CONTEXT_UNAWARE_GDISCALED = -5
        }

        /// <summary>
        /// Sets the thread's DPI awareness and returns the one it had, to be set back afterwards.
        /// </summary>
        public static DPI_AWARENESS_CONTEXT SetThreadDpiAwareContext(DPI_AWARENESS_CONTEXT context)
        {
            try
            {
                IntPtr previousContext = SetThreadDpiAwarenessContext(new IntPtr((int)context));
                if (previousContext == IntPtr.Zero)
                {
                    return context;
                }

                foreach (DPI_AWARENESS_CONTEXT candidate in Enum.GetValues(typeof(DPI_AWARENESS_CONTEXT)))
                {
                    if (AreDpiAwarenessContextsEqual(previousContext, new IntPtr((int)candidate)))
                    {
                        return candidate;
                    }
                }

                return context;
            }
            catch (EntryPointNotFoundException)
            {
                return context;
            }
            catch (DllNotFoundException)
            {
                return context;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AreDpiAwarenessContextsEqual(IntPtr dpiContextA, IntPtr dpiContextB);
    }
}
