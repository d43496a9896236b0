/*
 * Moves tabular text between the WPF clipboard and the toolkit's abstract clipboard. AddData packs
 * the supplied formats into one DataObject, with plain text as a string and CSV as a UTF-8 byte
 * stream, then places it on the clipboard. ExtractData reads it back, preferring plain text split
 * on tabs over CSV split on commas, and returns one string array per row that DelimitedTextReader
 * yields.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    public class WpfClipboard : AbstractClipboard
    {
        #region Public Methods

        public override void AddData(IDictionary<AbstractClipboard.DataFormat, string> formattedData)
        {
            DataObject importData = new DataObject();
            foreach (AbstractClipboard.DataFormat format in formattedData.Keys)
            {
                // Keys other than Text and CommaSeparatedValue fall through both branches and are
                // skipped without error.
                if (format == AbstractClipboard.DataFormat.Text)
                {
                    importData.SetData(System.Windows.DataFormats.Text, formattedData[format]);
                }
                else if (format == AbstractClipboard.DataFormat.CommaSeparatedValue)
                {
                    Stream csvStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(formattedData[format]));
                    importData.SetData(System.Windows.DataFormats.CommaSeparatedValue, csvStream);
                }
            }
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(importData, true);
        }

        public override string[][] ExtractData()
        {
            IDataObject dataObj = Clipboard.GetDataObject();
            DataAccess.DelimitedTextReader reader = null;
            List<string[]> clipboardText = new List<string[]>();

            try
            {
                // When both formats are present, text wins, so CSV is read only when no text is on
                // the clipboard.
                if (dataObj.GetDataPresent(DataFormats.Text))
                {
                    reader = new DataAccess.DelimitedTextReader(new MemoryStream(
                        System.Text.Encoding.UTF8.GetBytes((string)dataObj.GetData(DataFormats.Text))), '\t');
                }
                else if (dataObj.GetDataPresent(DataFormats.CommaSeparatedValue))
                {
                    reader = new DataAccess.DelimitedTextReader((Stream)dataObj.GetData(DataFormats.CommaSeparatedValue), ',');
                }
                // With neither format present, the method returns an empty array rather than null.
                if (reader != null)
                {
                    string[] data;
                    while ((data = reader.GetDelimitedStrings()) != null)
                    {
                        clipboardText.Add(data);
                    }
                }
            }
            finally
            {
                // Disposing in finally releases the reader even when reading a row throws.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            return clipboardText.ToArray();
        }

        #endregion
    }
}
