/*
 * Routes trace output to System.Diagnostics.Trace, tagging WriteLine calls with the "CanOpen"
 * category; Write passes text through without a category.
 */
namespace Obtanix.CanOpen
{
   using System.Diagnostics;
   static class Trace
   {
      const string TraceCategory = "CanOpen";

      public static void WriteLine(string message)
      {
         System.Diagnostics.Trace.WriteLine(message, Trace.TraceCategory);
      }

      public static void WriteLine(object obj)
      {
         System.Diagnostics.Trace.WriteLine(obj, Trace.TraceCategory);
      }

      public static void Write(string message)
      {
         System.Diagnostics.Trace.Write(message);
      } 
   }   
}
