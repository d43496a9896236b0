// Stand-in for SciChart.Charting.Numerics.TickProviders (not served): where an axis puts its major and
// minor ticks. 009's BarChartTickProvider computes both itself; the stand-in computes none.
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Numerics.TickProviders
{
    public interface ITickProvider
    {
        IList<double> GetMajorTicks(IAxisParams axis);

        IList<double> GetMinorTicks(IAxisParams axis);
    }

    public abstract class NumericTickProvider : ITickProvider
    {
        public abstract IList<double> GetMajorTicks(IAxisParams axis);

        public abstract IList<double> GetMinorTicks(IAxisParams axis);
    }
}
