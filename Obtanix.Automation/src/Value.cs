using System;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;

namespace Obtanix.Automation
{
    /// <summary>
    /// This class represents a ValueManager.Value object.
    /// </summary>
    public class Value : IValue
    {
        /// <summary>
        /// All fields are set once in the constructor, so a Value never changes after it is
        /// created.
        /// </summary>
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible _value;

        /// <summary>
        /// Creates a new instance of a ValueManager.Value.
        /// </summary>
        /// <param name="timeStamp">The date when the value was read.</param>
        /// <param name="errorMessage">A description indicating any errors which occurred while reading the value.</param>
        /// <param name="value">The value that was read.</param>
        public Value(DateTime timeStamp, string errorMessage, IConvertible value)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            // The value may be null, for example when the read failed and only ErrorMessage is
            // set.
            _value = value;
        }

        #region IValue Members

        /// <summary>
        /// The date when the value was read.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        /// <summary>
        /// A description indicating any errors which occurred while reading the value.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// The data type which stores the value.
        /// </summary>
        public IConvertible Data
        {
            get { return _value; }
        }

        #endregion

        /// <summary>
        /// Gets the string representation of this object.
        /// </summary>
        /// <returns>the string representation of this object.</returns>
        public override string ToString()
        {
            // A null value gives an empty string, so callers can show any Value without a null
            // check.
            if (_value == null)
            {
                return string.Empty;
            }

            return _value.ToString();
        }
    }
}
