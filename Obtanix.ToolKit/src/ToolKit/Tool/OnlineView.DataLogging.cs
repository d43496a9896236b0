using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    public partial class OnlineView
    {
        /// <summary>
        /// The data logging of the open tool, as the application registers it among the tool's
        /// services; null while it has none.
        /// </summary>
        public DataLogProvider DataLogProvider => GetService(typeof(DataLogProvider)) as DataLogProvider;
    }
}
