// Stand-in for SciChart.Data.Model.RangeFactory (not served): builds the range that fits the type of
// the bounds 009 passes (DateTime gives a DateRange, double a DoubleRange).
using System;

namespace SciChart.Data.Model
{
    public static class RangeFactory
    {
        public static IRange NewRange(IComparable min, IComparable max)
        {
            if (min is DateTime minDate && max is DateTime maxDate)
            {
                return new DateRange(minDate, maxDate);
            }

            if (min is double minDouble && max is double maxDouble)
            {
                return new DoubleRange(minDouble, maxDouble);
            }

            throw new ArgumentException(string.Format("No range type for bounds of type {0} and {1}.",
                min == null ? "null" : min.GetType().Name, max == null ? "null" : max.GetType().Name));
        }
    }
}
