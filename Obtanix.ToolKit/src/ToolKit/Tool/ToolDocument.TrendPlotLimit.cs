namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        /// <summary>
        /// The most plots a trend on the fly of the tool takes without an advanced licence (kept in
        /// the tool's properties); uint.MaxValue for no limit.
        /// </summary>
        public uint TrendPlotLimit
        {
            get { return _toolProperties.TrendPlotLimit; }
            set { _toolProperties.TrendPlotLimit = value; }
        }
    }
}
