// Stand-in for SciChart.Data.Model.Range<T> (not served): the typed base of DoubleRange and DateRange;
// two ranges of the same type with the same Min and Max are equal.
using System;

namespace SciChart.Data.Model
{
    public abstract class Range<T> : IRange where T : IComparable
    {
        protected Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; protected set; }

        public T Max { get; protected set; }

        IComparable IRange.Min
        {
            get { return Min; }
        }

        IComparable IRange.Max
        {
            get { return Max; }
        }

        IComparable IRange.Diff
        {
            get { return GetDiff(); }
        }

        public abstract DoubleRange AsDoubleRange();

        protected abstract T GetDiff();

        public override bool Equals(object obj)
        {
            return obj is Range<T> other && other.GetType() == GetType() && Equals(other.Min, Min) && Equals(other.Max, Max);
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ (Max.GetHashCode() * 397);
        }
    }
}
