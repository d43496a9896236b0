using System;
using System.Text;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a value returned from a ArrayParameter.
    /// </summary>
    public class ArrayValue : IValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible[] _values;

        /// <summary>
        /// Constructs a value.
        /// </summary>
        /// <param name="timeStamp">When the value was recorded.</param>
        /// <param name="errorMessage">An error message if reading the value was not completely successful.</param>
        /// <param name="values">The array of values.</param>
        public ArrayValue(DateTime timeStamp, string errorMessage, IConvertible[] values)
        {
            // The array is kept by reference, so later changes to the caller's array show through
            // Data.
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _values = values;
        }

        /// <summary>
        /// When the value was recorded.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        /// <summary>
        /// An error message if reading the value was not completely successful.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }


        /// <summary>
        /// The array of values.
        /// </summary>
        public IConvertible[] Data
        {
            get { return _values; }
        }

        /// <summary>
        /// Convert the values in the Data array to a comma-separated string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null and empty both give an empty string, so ToString alone cannot tell them apart.
            if (_values == null || _values.Length == 0)
                return string.Empty;
            var valsSb = new StringBuilder();
            foreach (var val in _values)
            {
                // A null entry still emits a separator, keeping positions aligned; for example {1,
                // null, 3} gives "1, , 3".
                if (val == null)
                {
                    valsSb.Append(", ");
                    continue;
                }
                valsSb.Append(val.ToString() + ", ");
            }

            // Drops the trailing ", " added after the last item; the length is at least 2 here
            // because the array is non-empty.
            return valsSb.ToString(0, valsSb.Length - 2);
        }
    }
}
