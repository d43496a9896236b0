// Stand-in for SciChart (not served): 009's ToolKitApi.cs imports SciChart.Charting.Common.Extensions
// for the IndexOf extension it calls on a sequence.
using System.Collections.Generic;

namespace SciChart.Charting.Common.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>The position of the first item equal to the one given, or -1.</summary>
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            var index = 0;
            foreach (var candidate in items)
            {
                if (comparer.Equals(candidate, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
