using System;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Numeric label provider displaying boolean values (e.g. 0, 1) as text (e.g. False, True).
    /// </summary>
    public class BooleanLabelProvider : RotationalLabelProvider
    {
        private readonly ParameterValueLog _parameterValueLog;

        public BooleanLabelProvider(Plot plot) : base(plot)
        {
            _parameterValueLog = plot.ParameterValueLog;
        }

        /// <summary>
        /// Formats boolean values as text.
        /// </summary>
        /// <param name="dataValue">The Y data value. Can be of type double or elemental OutputValues type (e.g. int, boolean).</param>
        /// <returns>The formatted string representation of the data value.</returns>
        public override string FormatLabel(IComparable dataValue)
        {
            // Its result is discarded; only the enumeration lookup decides the text.
            base.FormatLabel(dataValue);
            // The value is converted to double so boxed integers and booleans also match. Exact
            // equality means a tick between enumeration values gets no label.
            var matchingElement =
                _parameterValueLog.Enumeration.Elements.FirstOrDefault(
                    element => element.NonLocalizedElement.Value == Convert.ToDouble(dataValue));

            if (matchingElement != null)
                return _parameterValueLog.Enumeration.GetDisplayString(matchingElement.DefaultText);

            // Ticks with no matching element stay blank.
            return string.Empty;
        }
    }
}
