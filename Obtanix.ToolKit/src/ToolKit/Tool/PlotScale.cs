using Obtanix.ToolKit.Interfaces;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The vertical scale of a chart as one property: "Auto", or "Low: x, High: y" (the text
    /// PlotScaleTypeConverter reads back), with the provider's values as its parts.
    /// </summary>
    public class PlotScale
    {
        private readonly IScalePropertyProvider _provider;

        public PlotScale(IScalePropertyProvider provider)
        {
            _provider = provider;
        }

        public bool AutoScale
        {
            get { return _provider.AutoScale; }
            set { _provider.AutoScale = value; }
        }

        public float ScaleLow
        {
            get { return _provider.ScaleLow; }
            set { _provider.ScaleLow = value; }
        }

        public float ScaleHigh
        {
            get { return _provider.ScaleHigh; }
            set { _provider.ScaleHigh = value; }
        }

        public override string ToString()
        {
            return AutoScale ? "Auto" : string.Format("Low: {0}, High: {1}", ScaleLow, ScaleHigh);
        }
    }
}
