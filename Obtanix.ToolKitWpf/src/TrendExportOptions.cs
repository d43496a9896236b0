/*
 * Holds trend export settings as settable properties, each with a default such as chart-scope
 * parameters and all samples; the Serializable attribute lets attribute-based serializers handle
 * an instance.
 */
using System;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf
{
    [Serializable]
    class TrendExportOptions : ITrendExportOptions
    {
        public string FileName { get; set; } = String.Empty;

        public TrendExportParameters ExportParameters { get; set; } = TrendExportParameters.ChartScope;

        public TrendExportSamples ExportSamples { get; set; } = TrendExportSamples.AllSamples;

        /// <summary>
        /// Interval in seconds, defaulting to one second.
        /// </summary>
        public float ResampleRateSeconds { get; set; } = 1F;

        public bool IncludeCalculatedPlots { get; set; } = false;

        public bool ResampleDataLog { get; set; } = false;
    }
}
