using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The value of one attribute of one event, as shown in an event list column; columns sort
    /// their rows by it (as text here, numerically or by date in the subclasses).
    /// </summary>
    public class EventValue : IComparable
    {
        public EventValue(string value)
        {
            Value = value ?? string.Empty;
        }

        public string Value { get; }

        public virtual int CompareTo(object obj)
        {
            var other = obj as EventValue;
            return other == null ? 1 : string.Compare(Value, other.Value, StringComparison.CurrentCulture);
        }

        public override string ToString() => Value;
    }
}
