using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The logic of a logic manager as the user reads it: LogicManagerValue.DefaultText with each
    /// input named in the user's language.
    /// </summary>
    public static class LogicManagerValueExtensions
    {
        /// <param name="inputEnumerations">The localized names of the inputs of each of the three terms.</param>
        public static string ToString(this LogicManagerValue value, LocalizedEnumeration[] inputEnumerations)
        {
            return "(" + Term(value.UnaryOperator1, value.InputSelector1, inputEnumerations, 0) + " " + value.BinaryOperator1 + " "
                + Term(value.UnaryOperator2, value.InputSelector2, inputEnumerations, 1) + ") "
                + value.BinaryOperator2 + " " + Term(value.UnaryOperator3, value.InputSelector3, inputEnumerations, 2);
        }

        private static string Term(LogicManagerValue.UnaryOperator op, EnumerationDescriptor.EnumerationElement input, LocalizedEnumeration[] inputEnumerations, int index)
        {
            if (op == LogicManagerValue.UnaryOperator.None || op == LogicManagerValue.UnaryOperator.Always)
            {
                return op.ToString();
            }
            return op + "(" + InputName(input, inputEnumerations, index) + ")";
        }

        private static string InputName(EnumerationDescriptor.EnumerationElement input, LocalizedEnumeration[] inputEnumerations, int index)
        {
            if (input == null)
            {
                return "?";
            }
            var enumeration = inputEnumerations != null && index < inputEnumerations.Length ? inputEnumerations[index] : null;
            return enumeration != null && enumeration.CanLocalize ? enumeration.GetDisplayString(input.Name) : input.Name;
        }
    }
}
