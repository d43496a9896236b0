namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The trend chart configurations saved in a set of user options.
    /// </summary>
    public partial class TrendChartConfigurations
    {
        private readonly ToolUserOptions _options;

        public TrendChartConfigurations(ToolUserOptions options)
        {
            _options = options;
        }
    }
}
