using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool
{
    public partial class TrendChartDescriptor
    {
        /// <summary>
        /// A chart with one plot of the parameter, as the designer builds it from the SID tree: the
        /// chart logs to a data log that the tool's data logging gives it (with none, to a data
        /// log of its own), and the plot takes the default identifier of the parameter.
        /// </summary>
        public TrendChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, DataLogProvider dataLogProvider,
            IDescriptorProvider descriptorProvider)
            : this(dataLogProvider?.CreateDataLog(), null)
        {
            var log = _dataLog.AddParameterValueLog(ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName), toolParameterName, parameterDescriptor,
                GetLocalizedEnumeration(toolParameterName, parameterDescriptor, descriptorProvider));
            AddPlot(new Plot(GetNextColor(), log, EarliestOriginalStartTime, default(NumberFormat), false, false, Plot.VerticalAxisPosition.Left));
        }
    }
}
