using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Numeric label provider eliminating decimal point numbers.
    /// </summary>
    public class IntegerLabelProvider : RotationalLabelProvider
    {
        public IntegerLabelProvider(Plot plot) : base(plot)
        {
        }

        /// <summary>
        /// Formats the label as an integer.
        /// </summary>
        /// <param name="dataValue">The Y data value. Can be of type double or elemental OutputValues type (e.g. int, boolean).</param>
        /// <returns>The formatted string representation of the data value.</returns>
        public override string FormatLabel(IComparable dataValue)
        {
            // Any value whose text does not parse as a long, such as "2.5", gives an empty label,
            // so only whole-number ticks show text; a value like 1E+20 also fails to parse.
            if(!long.TryParse(dataValue.ToString(), out var result))
            {
                return string.Empty;
            }

            return dataValue.ToString();
        }
    }
}
