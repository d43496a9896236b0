namespace Obtanix.ToolKit.Diagnostics
{
    /// <summary>The application's diagnostics log, as a service (see DiagnosticLogger).</summary>
    public interface IDiagnosticLogger
    {
        /// <summary>The log file the trace is appended to.</summary>
        string FilePath { get; }
    }
}
