using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolProperties
    {
        [JsonProperty("TrendPlotLimit")]
        private uint _trendPlotLimit = uint.MaxValue;

        /// <summary>
        /// The most plots a trend on the fly of the tool takes without an advanced licence;
        /// uint.MaxValue for no limit.
        /// </summary>
        public uint TrendPlotLimit
        {
            get { return _trendPlotLimit; }
            set { _trendPlotLimit = value; Signal(nameof(TrendPlotLimit)); }
        }
    }
}
