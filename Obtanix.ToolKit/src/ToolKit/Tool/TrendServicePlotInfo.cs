using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// What a trend needs to plot one parameter: its name and descriptor, and the label, units,
    /// enumeration and number format the component shows it with.
    /// </summary>
    public class TrendServicePlotInfo
    {
        public TrendServicePlotInfo(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label,
            LocalizedString units, LocalizedEnumeration localizedEnumeration)
            : this(toolParameterName, descriptor, label, units, localizedEnumeration, NumberFormat.Auto)
        {
        }

        public TrendServicePlotInfo(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label,
            LocalizedString units, LocalizedEnumeration localizedEnumeration, NumberFormat numberFormat)
        {
            ToolParameterName = toolParameterName;
            Descriptor = descriptor;
            Label = label;
            Units = units;
            LocalizedEnumeration = localizedEnumeration;
            NumberFormat = numberFormat;
        }

        public ToolParameterName ToolParameterName { get; }

        public ParameterDescriptor Descriptor { get; }

        public LocalizedString Label { get; }

        public LocalizedString Units { get; }

        public LocalizedEnumeration LocalizedEnumeration { get; }

        /// <summary>
        /// Auto for a plot without a number format of its own (an enumeration).
        /// </summary>
        public NumberFormat NumberFormat { get; }
    }
}
