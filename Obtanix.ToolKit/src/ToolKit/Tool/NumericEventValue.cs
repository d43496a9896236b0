/*
 * Orders event values by number. When both sides are NumericEventValue and both texts parse as
 * invariant-culture floating-point numbers, they compare by value; a text that does not parse
 * sorts before one that does.
 */
using System.Globalization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>An event attribute holding a number; sorts by its value, with non-numbers first.</summary>
    public class NumericEventValue : EventValue
    {
        public NumericEventValue(string value)
            : base(value)
        {
        }

        public override int CompareTo(object obj)
        {
            var other = obj as NumericEventValue;
            if (other == null)
            {
                // Any other kind of value is compared by the base class.
                return base.CompareTo(obj);
            }
            double thisValue;
            double otherValue;
            bool thisIsNumber = double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out thisValue);
            bool otherIsNumber = double.TryParse(other.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out otherValue);
            if (thisIsNumber && otherIsNumber)
            {
                return thisValue.CompareTo(otherValue);
            }
            // Two non-numbers compare equal (false against false gives 0). A number against a
            // non-number gives 1, because true sorts after false.
            return thisIsNumber.CompareTo(otherIsNumber);
        }
    }
}
