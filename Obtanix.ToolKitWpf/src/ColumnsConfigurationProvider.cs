using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// The user's default columns of new data grids and of new trend charts' parameter lists, as
    /// kept in the application properties.
    /// </summary>
    public class ColumnsConfigurationProvider : IColumnsConfigurationProvider
    {
        public DataGridColumnsConfiguration DataGridColumnsConfiguration => WpfApplicationProperties.Singleton.DefaultDataGridColumnsConfiguration;

        public PlotLegendConfiguration TrendChartColumnsConfiguration => WpfApplicationProperties.Singleton.DefaultTrendChartPlotLegendConfiguration;
    }
}
