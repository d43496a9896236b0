/*
 * Exception type for errors in reading delimited text. It offers the standard message,
 * inner-exception and serialization constructors.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DelimitedTextReaderException : Exception
    {
        /// <summary>
        /// A fixed general message is used when no message is given.
        /// </summary>
        public DelimitedTextReaderException()
            : this("The DelimitedTextReader encountered an error.")
        {
        }

        public DelimitedTextReaderException(string message)
            : base(message)
        {
        }

        public DelimitedTextReaderException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Used when an instance is deserialized, as Serializable exceptions need.
        /// </summary>
        protected DelimitedTextReaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
