/*
 * Reads a CSV data log laid out as DataLogCsvFormatter writes it. The layout is a header row of
 * column names with time first, then a second row with a record count or type names, then data
 * rows with their time in the first column. Reset makes a full pass to learn the column types and
 * the time range, then reopens the file for row-by-row reading. Repeated column names get "~n"
 * suffixes, and GetCurrentSample maps these back to the raw name and occurrence. Every sample
 * comes from the single current record, so all callers of one reader see the same row.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.TextDataLog
{
    public class CsvDataLogFileReader : IDisposable
    {
        /// <summary>
        /// Joins a repeated column name to its occurrence number, as in "Speed~1".
        /// </summary>
        internal const char DuplicateNameDelimiter = '~';
        private readonly string _filePath;
        private CsvReader _csvReader;
        private long _reportedSampleCount;
        private IDictionary<string, IDataTypeDescriptor> _parameterDataTypes = new Dictionary<string, IDataTypeDescriptor>();
        /// <summary>
        /// Holds the raw name once for each extra occurrence, so three columns named "A" add "A"
        /// twice.
        /// </summary>
        private List<string> _duplicateNames = new List<string>();
        /// <summary>
        /// True until the first ReadNextRecord; while it is true, samples report MinValue time and
        /// a NaN value.
        /// </summary>
        private bool _beforeStartOfData = true;

        public CsvDataLogFileReader(string filePath)
        {
            _filePath = filePath;
            Reset();
        }

        public void Dispose()
        {
            if (_csvReader != null)
            {
                _csvReader.Dispose();
            }
            _csvReader = null;
        }

        public string[] ParameterNames
        {
            get { return _parameterDataTypes.Keys.ToArray(); }
        }

        public long ReportedSampleCount
        {
            get { return _reportedSampleCount; }
        }

        public DateTime StartTime { get; private set; }

        public DateTime LastUpdateTime { get; private set; }

        public bool HasDuplicateNames
        {
            get { return _duplicateNames.Count > 0; }
        }

        public IDataTypeDescriptor GetTypeDescriptor(string uniqueParamName)
        {
            if (_parameterDataTypes.ContainsKey(uniqueParamName))
            {
                return _parameterDataTypes[uniqueParamName];
            }
            return null;
        }

        public DataLogging.ParameterValueSample GetCurrentSample(string uniqueParamName)
        {
            if (_beforeStartOfData)
            {
                return new DataLogging.ParameterValueSample(DateTime.MinValue, Double.NaN);
            }

            try
            {
                var result = GetDuplicateNameIndexAndRawName(uniqueParamName);
                int index = result.Item1;
                string rawName = result.Item2;
                // GetField with a name and an index reads the index-th column of that name,
                // counting from zero, which matches the suffix numbering. "A" reads the first "A"
                // column and "A~2" reads the third.
                var fieldAsFloat = _csvReader.GetField<float>(rawName, index);
                return new DataLogging.ParameterValueSample(GetDateTime(_csvReader.GetField(_csvReader.HeaderRecord[0])), fieldAsFloat);
            }
            catch
            {
                // Any failure, such as an unknown name or a field that does not parse as a float,
                // yields MaxValue time, which CsvValueEnumerator treats as the end of data.
                return new DataLogging.ParameterValueSample(DateTime.MaxValue, Double.NaN);
            }            
        }

        public bool ReadNextRecord()
        {
            _beforeStartOfData = false;
            if (_csvReader == null)
            {
                return false;
            }

            return _csvReader.Read();
        }

        /// <summary>
        /// Uses a separate reader for the scan. It then opens a fresh reader and leaves it on the
        /// data type row, so the next ReadNextRecord lands on the first data row.
        /// </summary>
        public void Reset()
        {
            _parameterDataTypes.Clear();
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture);
            // A null handler stops CsvHelper from throwing when a row has fewer fields than the
            // header.
            configuration.MissingFieldFound = null;
            using (var streamReader = new StreamReader(_filePath))
            {
                using (var csv = new CsvReader(streamReader, configuration, false))
                {
                    csv.Read();
                    csv.ReadHeader();
                    ParseSecondHeaderRow(csv);
                    SetTimeRange(csv, csv.HeaderRecord[0]);
                }
            }

            _csvReader?.Dispose();
            _csvReader = new CsvReader(new StreamReader(_filePath), configuration, false);
            _csvReader.Read();
            _csvReader.ReadHeader();
            _csvReader.Read();
        }

        private void ParseSecondHeaderRow(CsvReader csvReader)
        {
            csvReader.Read();
            // If the second row's time field is a whole number, it is taken as the reported sample
            // count. Otherwise the first parameter column must hold a known type name, or the file
            // is rejected.
            if (!csvReader.TryGetField<long>(csvReader.HeaderRecord[0], out _reportedSampleCount))
            {
                IDataTypeDescriptor descriptor = GetDataTypeDescriptor(csvReader[csvReader.HeaderRecord[1]]);
                if (descriptor == null)
                    throw new FormatException("Unrecognized format. Record Count or Data Type must be specified.");
            }
            for (int i = 1; i < csvReader.HeaderRecord.Length; i++)
            {
                IDataTypeDescriptor descriptor = GetDataTypeDescriptor(csvReader.GetField<string>(i));
                if (descriptor == null)
                    descriptor = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
                string columnName = csvReader.HeaderRecord[i];
                if (_parameterDataTypes.ContainsKey(columnName))
                {
                    _duplicateNames.Add(columnName);
                    // The first column keeps the plain name and later ones get numbered names, so
                    // columns A, A, A become "A", "A~1" and "A~2".
                    columnName = CreateUniqueName(columnName, 1);
                }
                _parameterDataTypes.Add(columnName, descriptor);
            }
        }

        private void SetTimeRange(CsvReader csvReader, string timeHeader)
        {
            string minTimeStr = DataLogBuffer.DataLogMinDate.ToString();
            string maxTimeStr = DataLogBuffer.DataLogMinDate.ToString();

            // The first data row gives the start time and the last data row gives the last update
            // time. Rows are taken in file order, not compared. With no data rows, both times stay
            // at DataLogMinDate.
            while (csvReader.Read())
            {
                minTimeStr = csvReader[timeHeader];
                maxTimeStr = minTimeStr;
                break;
            }
            while (csvReader.Read())
            {
                maxTimeStr = csvReader[timeHeader];
            }
            
            StartTime = GetDateTime(minTimeStr);
            LastUpdateTime = GetDateTime(maxTimeStr);
        }

        private DateTime GetDateTime(string strValue)
        {
            double result;
            // A number is read as seconds after DataLogMinDate, so "1.5" adds 15,000,000 ticks.
            // Rounding to seven decimals before the truncating cast absorbs float error, so
            // 14999999.99999999 still gives 15000000. Any other text is parsed as a date and time
            // in the current culture.
            if (double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                long ticks = (long)Math.Round(result * 10000000, 7);
                return DataLogBuffer.DataLogMinDate.AddTicks(ticks);
            }
            else
            {
                return DateTime.Parse(strValue);
            }
        }

        private IDataTypeDescriptor GetDataTypeDescriptor(string dataTypeString)
        {
            IDataTypeDescriptor dataTypeDescriptor = null;
            // Only the first letter counts, without regard to case: "Integer", "int" and "I" all
            // give an integer type. The time column's "DateTime" or "Seconds" give null.
            if(!string.IsNullOrEmpty(dataTypeString) && dataTypeString.ToUpper().StartsWith("I"))
            {
                dataTypeDescriptor = new IntegerDescriptor(32, true);
            }
            else if (!string.IsNullOrEmpty(dataTypeString) && dataTypeString.ToUpper().StartsWith("B"))
            {
                dataTypeDescriptor = new BooleanDescriptor(8);
            }
            else if(!string.IsNullOrEmpty(dataTypeString) && dataTypeString.ToUpper().StartsWith("A"))
            {
                dataTypeDescriptor = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
            }
            return dataTypeDescriptor;
        }

        private (int, string) GetDuplicateNameIndexAndRawName(string plotParamName)
        {
            // The last '~' splits the name, so "A~2" gives raw name "A" and suffix 2. This returns
            // (2, "A") only when "A" appears at least twice in the duplicates list. A name with no
            // '~', a suffix that is not a number, or a suffix past the duplicates seen falls back
            // to index 0 and the full name.
            int nameLastIndex = plotParamName.LastIndexOf(DuplicateNameDelimiter);
            if (nameLastIndex < 0)
            {
                return (0, plotParamName);
            }
            
            string rawName = plotParamName.Substring(0, nameLastIndex);
            int numberStart = nameLastIndex + 1;
            int suffixNumber;
            int.TryParse(plotParamName.Substring(numberStart, plotParamName.Length - numberStart), out suffixNumber);
            var names = _duplicateNames.Where(name => name.Equals(rawName));
            for (int i = 1; i <= names.Count(); i++)
            {
                if (suffixNumber == i)
                {
                    return (i, rawName);
                }
            }
            return (0, plotParamName);
        }
        
        private string CreateUniqueName(string name, int startSuffix)
        {
            var proposedName = name + DuplicateNameDelimiter + startSuffix;
            // Tries name~1, then name~2 and so on, until no existing key equals the proposed name.
            foreach (var paramName in _parameterDataTypes.Keys.Where(paramName => paramName.StartsWith(name)))
            {
                if (paramName.Equals(proposedName))
                {
                    return CreateUniqueName(name, ++startSuffix);
                }
            }
            return proposedName;
        }
    }
}
