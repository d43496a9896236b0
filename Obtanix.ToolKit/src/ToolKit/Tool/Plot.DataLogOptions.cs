using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A plot read back from a data log's options file draws the log of the same parameter in the
    /// data log source it is mapped to.
    /// </summary>
    public partial class Plot
    {
        /// <summary>
        /// Makes the plot draw that log in place of the one it was read with.
        /// </summary>
        internal void UseParameterValueLog(ParameterValueLog parameterValueLog)
        {
            if (parameterValueLog == null || ReferenceEquals(parameterValueLog, _parameterValueLog))
            {
                return;
            }
            _parameterValueLog = parameterValueLog;
            SignalPropertyChanged(nameof(ParameterValueLog));
        }
    }
}
