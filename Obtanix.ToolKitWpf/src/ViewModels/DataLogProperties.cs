/*
 * Presents a trend chart's data log settings for property display. The values are copied once at
 * construction: one source built from the descriptor's file name and 0, and the descriptor's time
 * span. Both properties are get-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class DataLogProperties
    {
        public DataLogProperties(TrendChartDescriptor trendChartDescriptor)
        {
            Sources = new List<DataLogSource> { new DataLogSource(trendChartDescriptor.FileName, 0) };
            TimeSpan = trendChartDescriptor.TimeSpan;
        }

        /// <summary>
        /// Category and Description group and annotate the property in a property grid.
        /// </summary>
        [Category("Sources")]
        [Description("List of data log source files used by the chart.")]
        public List<DataLogSource> Sources { get; }

        /// <summary>
        /// The toolkit's TimeSpanConverter controls how the span is shown as text.
        /// </summary>
        [Category("Data")]
        [DisplayName("Time Span")]
        [Description("The window of time displayed in the chart.")]
        [TypeConverter(typeof(Obtanix.ToolKit.Tool.TimeSpanConverter))]
        public TimeSpan TimeSpan { get; }
    }
}
