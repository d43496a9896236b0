/*
 * A mutable time/value pair for one logged reading, where a NaN value means no reading. The
 * Invalid sentinel pairs DateTime.MaxValue with NaN. Equality treats two NaN values as equal, so a
 * sample can be compared with Invalid.
 */
using System;
using System.Globalization;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    public struct ParameterValueSample : IEquatable<ParameterValueSample>
    {
        /// <summary>
        /// IsInvalid holds only for this exact pair, so a NaN sample at an ordinary time has no
        /// value but is not invalid.
        /// </summary>
        public static readonly ParameterValueSample Invalid = new ParameterValueSample(DateTime.MaxValue, Double.NaN);

        private DateTime _time;
        private Double _value;

        public ParameterValueSample(DateTime time, Double value)
        {
            _time = time;
            _value = value;
        }


        public bool HasValue
        {
            get { return !Double.IsNaN(_value); }
        }

        public bool IsInvalid
        {
            get { return Equals(Invalid); }
        }

        public DateTime Time
        {
            get { return _time; }
            
            set { _time = value; }
        }

        public Double Value
        {
            get { return _value; }
            
            set { _value = value; }
        }


        public override bool Equals(object obj)
        {
            return obj is ParameterValueSample && Equals((ParameterValueSample)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.CurrentCulture, "{{Time={0}, Value={1}}}", _time, _value);
        }


        /// <summary>
        /// Plain == on NaN is false, so the explicit NaN test makes two NaN samples at the same
        /// time compare equal.
        /// </summary>
        public bool Equals(ParameterValueSample other)
        {
            return other._time == _time &&
                   (other._value == _value || (Double.IsNaN(_value) && Double.IsNaN(other._value)));
        }
    }
}
