/*
 * An immutable pair of comparable struct values whose constructor puts the smaller value in Min.
 * Newtonsoft.Json serialises only the two private fields, because the type opts in. Equality and
 * ordering both compare Min first, then Max.
 */
using System;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Range<T> : IComparable<Range<T>>, IEquatable<Range<T>> where T : struct, IComparable<T>
    {
        /// <summary>
        /// With opt-in serialisation only these fields are written, under the names Min and Max.
        /// </summary>
        [JsonProperty("Min")]
        private readonly T _min;
        [JsonProperty("Max")]
        private readonly T _max;

        public Range(T min, T max)
        {
            // Arguments are swapped when needed, so Min never exceeds Max: new Range<int>(5, 2)
            // gives Min 2, Max 5; equal values take the else branch with the same result.
            if (min.CompareTo(max) < 0)
            {
                _min = min;
                _max = max;
            }
            else
            {
                _min = max;
                _max = min;
            }
        }

        public T Min
        {
            get { return _min; }
        }

        public T Max
        {
            get { return _max; }
        }

        public override string ToString()
        {
            return $"Min: {Min}, Max: {Max}";
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Range<T> && Equals((Range<T>) obj);
        }

        public bool Equals(Range<T> other)
        {
            if (Min.CompareTo(other.Min) != 0)
                return false;
            return Max.CompareTo(other.Max) == 0;
        }

        public static bool operator ==(Range<T> left, Range<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Range<T> left, Range<T> right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Bypasses the constructor and returns the default struct, so Min and Max are default(T),
        /// for example 0 and 0 for int.
        /// </summary>
        public Range<T> Empty
        {
            get { return new Range<T>(); }
        }

        /// <summary>
        /// Orders lexicographically: (1, 5) sorts before (2, 3) because the Min values differ, and
        /// Max only decides between ranges with equal Min.
        /// </summary>
        public int CompareTo(Range<T> other)
        {
            if (Min.CompareTo(other.Min) != 0)
                return Min.CompareTo(other.Min);
            if (Max.CompareTo(other.Max) != 0)
                return Max.CompareTo(other.Max);
            return 0;
        }
    }
}
