/*
 * Axis label provider that shows, for a numeric axis value, the display text of the matching
 * element in the plot's ParameterValueLog enumeration, or an empty string when no element matches.
 */
using System;
using System.Linq;
using SciChart.Charting;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Controls
{
    public class BooleanLabelProvider : RotationalLabelProvider
    {
        private readonly ParameterValueLog _parameterValueLog;

        public BooleanLabelProvider(Plot plot) : base(plot)
        {
            _parameterValueLog = plot.ParameterValueLog;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            base.FormatLabel(dataValue);

            // The value is unboxed as double and compared exactly, so 1.0 matches an element with
            // Value 1 while 0.5 matches none; the base label is computed but not used.
            LocalizedEnumeration.Element element = _parameterValueLog.Enumeration.Elements.FirstOrDefault(x => x.NonLocalizedElement.Value == (double)dataValue);
            if (element != null)
            {
                return _parameterValueLog.Enumeration.GetDisplayString(element.DefaultText);
            }
            else
            {
                return string.Empty;
            }
            
        }
    }
}
