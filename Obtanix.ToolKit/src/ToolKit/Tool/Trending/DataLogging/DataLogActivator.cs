using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Joins the data logs of trend charts made at run time (trends on the fly) to the devices of
    /// the open tool: each log activated gets the registry and polling groups through which its
    /// parameters are read.
    /// </summary>
    public class DataLogActivator
    {
        private readonly ParameterDocumentUserRegistry _registry;
        private readonly ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;

        public DataLogActivator(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _registry = registry;
            _pollingGroupProvider = pollingGroupProvider;
        }

        public void Activate(DataLogBase dataLog)
        {
            dataLog?.Activate(_registry, _pollingGroupProvider);
        }
    }
}
