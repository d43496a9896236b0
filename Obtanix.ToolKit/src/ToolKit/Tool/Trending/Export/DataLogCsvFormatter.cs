/*
 * Writes an export as CSV. WriteHeader wraps the stream in a CsvWriter and writes two header rows.
 * Each WritePlotData call then adds one data row, and FinishWriting flushes and releases the
 * writer, so WriteHeader must come first. The first header row holds "TimeStamp" and one label per
 * sample provider. The second row holds the time unit followed by one data type per provider. Data
 * rows keep the same provider order, so each value lands under its own header.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.Export
{
    public class DataLogCsvFormatter : IDataLogExportFormatter
    {
		/// <summary>
		/// Created by WriteHeader and cleared by FinishWriting or Dispose, so rows can only be
		/// written between those calls.
		/// </summary>
		private CsvWriter _csvWriter;

        public DataLogCsvFormatter()
        {
        }

        public void Dispose()
        {
            _csvWriter?.Dispose();
            _csvWriter = null;
        }

        public void WriteHeader(Stream stream, ExportDescriptor exportDescriptor)
		{
			// Passing false for leaveOpen means that disposing the writer also disposes the
			// StreamWriter, and the caller's stream with it.
			_csvWriter = new CsvWriter(new StreamWriter(stream), CultureInfo.InvariantCulture, false);

			try
			{
				WriteHeader(exportDescriptor);
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error trying to create HTML header Data.  " + ex.ToString());
				throw ex;
			}
        }

        public void WritePlotData(ExportDescriptor exportDescriptor, Dictionary<DataLogParameterDescriptor, ParameterValueSample> parameterValueSamples)
		{
			WriteRow(exportDescriptor, parameterValueSamples);
		}

        public void FinishWriting()
        {
			_csvWriter.Flush();
            _csvWriter?.Dispose();
            _csvWriter = null;
        }

		private void WriteHeader(ExportDescriptor exportDescriptor)
		{
			var dataTypeStrings = new List<string>();

			// This first entry describes the time column, so it lines up under "TimeStamp".
			// CsvDataLogFileReader tries to read this field as a record count and falls back to
			// the type names when it is not a number.
			dataTypeStrings.Add(exportDescriptor.IsDateTimeStampedData ? "DateTime" : "Seconds");
			_csvWriter.WriteField("TimeStamp");

			foreach (var sampleProvider in exportDescriptor.ParameterValueSampleProviders)
			{
				dataTypeStrings.Add(GetDataTypeString(sampleProvider.DataLogParameterDescriptor.ValueDataType));
				// For example, source "Run1" and label "Speed" give the header "Run1:Speed" when
				// overlaid, and just "Speed" otherwise.
				string logSource = exportDescriptor.IsOverlaid ? sampleProvider.DataLogSourceName + ":" : string.Empty;
				_csvWriter.WriteField(logSource + sampleProvider.DataLogParameterDescriptor.Label.ToString());
			}
			_csvWriter.NextRecord();

			foreach (var dataTypeStr in dataTypeStrings)
			{
				_csvWriter.WriteField(dataTypeStr);
			}
			_csvWriter.NextRecord();

		}

		/// <summary>
		/// Maps a value type to the names CsvDataLogFileReader recognises by their first letter.
		/// The listed integer types give "Integer", bool gives "Boolean", and any other type, such
		/// as double, gives "Analog".
		/// </summary>
		private string GetDataTypeString(Type dataType)
		{
			if (dataType.Equals(typeof(sbyte)) ||
				dataType.Equals(typeof(Int16)) ||
				dataType.Equals(typeof(Int32)) ||
				dataType.Equals(typeof(Int64)) ||
				dataType.Equals(typeof(byte)) ||
				dataType.Equals(typeof(UInt16)) ||
				dataType.Equals(typeof(UInt32)) ||
				dataType.Equals(typeof(UInt64)) ||
				dataType.Equals(typeof(Enum)))
			{
				return "Integer";
			}
			else if (dataType.Equals(typeof(bool)))
			{
				return "Boolean";
			}
			else
			{
				return "Analog";
			}
		}

		private void WriteRow(ExportDescriptor exportDescriptor, Dictionary<DataLogParameterDescriptor, ParameterValueSample> parameterValueSamples)
		{
			// The row time comes from the first provider in order that has a sample in this row.
			var timeStamp = default(ParameterValueSample);
			foreach (var sampleProvider in exportDescriptor.ParameterValueSampleProviders)
			{
				if (parameterValueSamples.TryGetValue(sampleProvider.DataLogParameterDescriptor, out timeStamp))
				{
					break;
				}
			}
			_csvWriter.WriteField(GetTimeStampString(timeStamp.Time, exportDescriptor));

            foreach (var sampleProvider in exportDescriptor.ParameterValueSampleProviders)
            {
                if(parameterValueSamples.ContainsKey(sampleProvider.DataLogParameterDescriptor))
                {
                    // Values are written in the invariant culture, so the decimal separator is a
                    // point whatever the machine's culture is.
                    _csvWriter.WriteField(parameterValueSamples[sampleProvider.DataLogParameterDescriptor].Value.ToString(CultureInfo.InvariantCulture));
                } 
                else
                {
                    // An empty field keeps the later values under their own headers when this
                    // provider has no sample in the row.
                    _csvWriter.WriteField("");
                }             
            }
            _csvWriter.NextRecord();
        }

		private string GetTimeStampString(DateTime timestamp, ExportDescriptor exportDescriptor)
		{
			if(exportDescriptor.IsDateTimeStampedData)
			{
				// The F specifiers drop trailing zero digits, so a time a quarter second past the
				// minute ends in seconds "00.25".
				return timestamp.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF");
			}
			// Seconds since the export start in the invariant culture, e.g. 90 seconds gives "90".
			return (timestamp - exportDescriptor.StartDate).TotalSeconds.ToString(CultureInfo.InvariantCulture);
		}
	}
}
