/*
 * Forwards trace text to System.Diagnostics.Trace only in builds defining CAN_TRACE_ENABLED;
 * otherwise the compiler removes every call, including its argument evaluation.
 */
namespace Obtanix.CanOpen
{
   using System.Diagnostics;
   static class DebugTrace
   {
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
      public static void Write(string message)
      {
         Trace.Write(message);
      }
   }

}
