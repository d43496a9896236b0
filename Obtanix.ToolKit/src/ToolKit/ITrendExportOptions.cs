namespace Obtanix.ToolKit
{
    /// <summary>
    /// What a trend chart or data log export writes: which parameters, which samples, and
    /// whether the log is resampled first.
    /// </summary>
    public interface ITrendExportOptions
    {
        TrendExportParameters ExportParameters { get; }

        TrendExportSamples ExportSamples { get; }

        bool ResampleDataLog { get; }

        float ResampleRateSeconds { get; }

        bool IncludeCalculatedPlots { get; }
    }
}
