using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Interfaces
{
    /// <summary>
    /// Something plotted on a vertical scale that is either automatic or runs from ScaleLow to
    /// ScaleHigh; PlotScale shows and edits the three together.
    /// </summary>
    public interface IScalePropertyProvider
    {
        bool AutoScale { get; set; }

        float ScaleLow { get; set; }

        float ScaleHigh { get; set; }

        PlotScale PlotScale { get; }
    }
}
