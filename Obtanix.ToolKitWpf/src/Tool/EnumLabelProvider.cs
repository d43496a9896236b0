using System;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Numeric label provider displaying the text representation of enumeration values.
    /// </summary>
    public class EnumLabelProvider : IntegerLabelProvider
    {
        private readonly ParameterValueLog _parameterValueLog;

        public EnumLabelProvider(Plot plot) : base(plot)
        {
            _parameterValueLog = plot.ParameterValueLog;
        }

        /// <summary>
        /// Formats enumerations according to the enumeration information.
        /// </summary>
        /// <param name="dataValue">The Y data value.  Can be of type double or elemental OutputValues type (e.g. int, boolean).</param>
        /// <returns>The formatted string representation of the data value.</returns>
        public override string FormatLabel(IComparable dataValue)
        {
            // Computed before the lookup so a value with no enumeration element falls back to its
            // integer text, or to empty when it is not a whole number.
            var baseFormatted = base.FormatLabel(dataValue);

            // The value is converted to double so boxed integers and booleans also match; FirstOrDefault
            // picks the first element when several share a value.
            var matchingElement =
                _parameterValueLog.Enumeration.Elements.FirstOrDefault(
                    element => element.NonLocalizedElement.Value == Convert.ToDouble(dataValue));
            if (matchingElement != null)
                return _parameterValueLog.Enumeration.GetDisplayString(matchingElement.DefaultText);

            return baseFormatted;
        }
    }
}
