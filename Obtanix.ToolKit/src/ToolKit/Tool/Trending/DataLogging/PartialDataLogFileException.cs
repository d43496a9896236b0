using System;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// An exception that a partial log file was opened.
    /// </summary>
    class PartialDataLogFileException : Exception
    {
        /// <summary>
        /// Create a new exception
        /// </summary>
        public PartialDataLogFileException() : base("DataLog file did not get closed properly")
        {

        }
    }
}
