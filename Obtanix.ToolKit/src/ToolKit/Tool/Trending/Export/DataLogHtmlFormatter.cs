/*
 * Writes an export as an HTML table over a caller's stream, one call at a time. WriteHeader opens
 * the writer and writes the page head and the column headings. Each WritePlotData call adds one
 * row, with the time cell followed by a cell per provider in the header's order. FinishWriting
 * closes the table and flushes, and Dispose releases the writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.Export
{
    /// <summary>
    /// Writes an export as an HTML page holding one table: a header row with the time column and
    /// each parameter's label (and units), then one row per time step.
    /// </summary>
    public class DataLogHtmlFormatter : IDataLogExportFormatter
    {
        /// <summary>
        /// The writer is created by WriteHeader and used by every later call, so WriteHeader must
        /// come first.
        /// </summary>
        private StreamWriter _writer;

        public void WriteHeader(Stream stream, ExportDescriptor exportDescriptor)
        {
            // Disposing this writer in Dispose also closes the given stream. Its default UTF-8
            // encoding matches the page's meta charset.
            _writer = new StreamWriter(stream);
            _writer.WriteLine("<!DOCTYPE html>");
            _writer.WriteLine("<html><head><meta charset=\"utf-8\"><title>Data Log</title>");
            _writer.WriteLine("<style>table{border-collapse:collapse}th,td{border:1px solid #999;padding:2px 6px;text-align:right}</style>");
            _writer.WriteLine("</head><body><table>");
            _writer.Write("<tr><th>");
            _writer.Write(exportDescriptor.IsDateTimeStampedData ? "Time" : "Seconds");
            _writer.Write("</th>");
            foreach (var sampleProvider in exportDescriptor.ParameterValueSampleProviders)
            {
                var descriptor = sampleProvider.DataLogParameterDescriptor;
                // Overlaid exports prefix each heading with its log's name, for example
                // "Run2:Speed (rpm)".
                string logSource = exportDescriptor.IsOverlaid ? sampleProvider.DataLogSourceName + ":" : string.Empty;
                string units = string.IsNullOrEmpty(descriptor.Units) ? string.Empty : " (" + descriptor.Units + ")";
                // The whole heading is encoded, so a '<' or '&' in a label reaches the page as
                // text.
                _writer.Write("<th>" + WebUtility.HtmlEncode(logSource + descriptor.Label + units) + "</th>");
            }
            _writer.WriteLine("</tr>");
        }

        public void WritePlotData(ExportDescriptor exportDescriptor, Dictionary<DataLogParameterDescriptor, ParameterValueSample> parameterValueSamples)
        {
            // The row's time comes from the first provider's sample, which must be in the
            // dictionary; the indexer throws otherwise.
            var first = parameterValueSamples[exportDescriptor.ParameterValueSampleProviders[0].DataLogParameterDescriptor];
            _writer.Write("<tr><td>");
            _writer.Write(WebUtility.HtmlEncode(exportDescriptor.IsDateTimeStampedData
                ? first.Time.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture)
                : (first.Time - exportDescriptor.StartDate).TotalSeconds.ToString(CultureInfo.CurrentCulture)));
            _writer.Write("</td>");
            foreach (var sampleProvider in exportDescriptor.ParameterValueSampleProviders)
            {
                ParameterValueSample sample;
                _writer.Write("<td>");
                // A parameter with no sample in this row gets an empty cell, so the columns stay
                // aligned with the headings.
                if (parameterValueSamples.TryGetValue(sampleProvider.DataLogParameterDescriptor, out sample))
                {
                    _writer.Write(WebUtility.HtmlEncode(sample.Value.ToString(CultureInfo.CurrentCulture)));
                }
                _writer.Write("</td>");
            }
            _writer.WriteLine("</tr>");
        }

        public void FinishWriting()
        {
            // This closes the table and page, then flushes so all rows reach the stream before it
            // is disposed.
            _writer.WriteLine("</table></body></html>");
            _writer.Flush();
        }

        public void Dispose()
        {
            _writer?.Dispose();
            _writer = null;
        }
    }
}
