/*
 * Sends this assembly's trace output to System.Diagnostics.Trace under the "Can" category.
 * DebugTrace offers the same calls, which are compiled out unless CAN_TRACE_ENABLED is defined.
 */
using System;
using System.Diagnostics;

namespace Obtanix.Can
{
    static class Trace
    {
        const string TraceCategory = "Can";

        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, TraceCategory);
        }

        public static void WriteLine(object obj)
        {
            System.Diagnostics.Trace.WriteLine(obj, TraceCategory);
        }

        public static void Write(String message)
        {
            // Unlike the WriteLine overloads, Write passes no category.
            System.Diagnostics.Trace.Write(message);
        }
    }

    static class DebugTrace
    {
        /// <summary>
        /// Callers built without CAN_TRACE_ENABLED drop these calls entirely, including evaluation
        /// of their arguments.
        /// </summary>
        [Conditional("CAN_TRACE_ENABLED")]
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        [Conditional("CAN_TRACE_ENABLED")]
        public static void WriteLine(object obj)
        {
            Trace.WriteLine(obj);
        }

        [Conditional("CAN_TRACE_ENABLED")]
        public static void Write(String message)
        {
            Trace.Write(message);
        }
    }
}
