/*
 * Event value that holds a date as text and orders dates by parsing both sides with the current
 * culture.
 */
using System;
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
  public class DateEventValue : EventValue
  {
    public DateEventValue(string value)
      : base(value)
    {
    }

    public override int CompareTo(object obj)
    {
      var o = obj as DateEventValue;

      if (o != null)
      {
        try
        {
          var thisDateTime = DateTime.Parse(Value, CultureInfo.CurrentCulture);
          var objDateTime = DateTime.Parse(o.Value, CultureInfo.CurrentCulture);

          return DateTime.Compare(thisDateTime, objDateTime);
        }
        catch
        {
          // ignored
        }
      }

      // Returns 0, treating the values as equal, when the other object is not a DateEventValue or
      // either string fails to parse, so comparing bad text never throws.
      return 0;
    }
  }
}
