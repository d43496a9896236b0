// Stand-in for SciChart.Data.Model.DateRange (not served): a range of DateTimes (the trend chart's
// horizontal axis). Diff is a TimeSpan; read through IRange, Diff is a DateTime of that many ticks.
using System;

namespace SciChart.Data.Model
{
    public class DateRange : Range<DateTime>
    {
        public DateRange(DateTime min, DateTime max)
            : base(min, max)
        {
        }

        public TimeSpan Diff
        {
            get { return Max - Min; }
        }

        public override DoubleRange AsDoubleRange()
        {
            return new DoubleRange(Min.Ticks, Max.Ticks);
        }

        protected override DateTime GetDiff()
        {
            return new DateTime(Diff.Ticks);
        }
    }
}
