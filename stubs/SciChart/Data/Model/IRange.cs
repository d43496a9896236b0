// Stand-in for SciChart.Data.Model.IRange (not served): a min/max pair of comparable values, as 009
// reads and sets the visible and data ranges of axes. Diff is Max minus Min in the range's own type.
using System;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; }

        IComparable Max { get; }

        IComparable Diff { get; }

        DoubleRange AsDoubleRange();
    }
}
