using System;
using System.Diagnostics;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The current time at the resolution of the high-resolution timer rather than the system
    /// clock's tick, so samples taken close together keep their order.
    /// </summary>
    public static class PreciseClock
    {
        private static readonly DateTime Start = DateTime.Now;
        private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

        public static DateTime Now => Start + Stopwatch.Elapsed;
    }
}
