using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The user's default columns of the data grids and of the trend charts' parameter lists;
    /// new components take a copy.
    /// </summary>
    public interface IColumnsConfigurationProvider
    {
        DataGridColumnsConfiguration DataGridColumnsConfiguration { get; }

        PlotLegendConfiguration TrendChartColumnsConfiguration { get; }
    }
}
