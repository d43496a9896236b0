using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit
{
    public partial interface IApplicationStateService
    {
        /// <summary>
        /// Where the open tool's data logs put their samples; a change raises PropertyChanged
        /// with this name, so the status bar can show that a log is written to a file (or failed).
        /// </summary>
        DataLogBase.LoggingState DataLoggingState { get; }
    }
}
