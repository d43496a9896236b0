using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The clipboard as the array and table editors see it: rows of cells in and out, in the
    /// formats listed. The application supplies the implementation for its UI.
    /// </summary>
    public abstract class AbstractClipboard
    {
        public enum DataFormat
        {
            Text,
            CommaSeparatedValue
        }

        /// <summary>
        /// Puts the same data on the clipboard in each of the formats given.
        /// </summary>
        public abstract void AddData(IDictionary<DataFormat, string> formattedData);

        /// <summary>
        /// The clipboard's text as rows of cells; empty when it holds no text.
        /// </summary>
        public abstract string[][] ExtractData();
    }
}
