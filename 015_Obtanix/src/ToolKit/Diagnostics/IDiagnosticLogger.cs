namespace Obtanix.ToolKit.Diagnostics
{
    /// <summary>The application's diagnostics log, as a service (see DiagnosticLogger).</summary>
    public interface IDiagnosticLogger
    {
    }
}
