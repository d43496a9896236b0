/*
 * Reads a CSV data log file into parameter descriptors and time-ordered value samples for trending
 * charts, and reports every read problem to the user through the informUser callback instead of
 * throwing. The file is reopened for each request, and nothing is cached beyond the descriptor
 * dictionary. DataLogParameterDescriptors must be read first: it fills the dictionary, the start
 * time and the last update time. GetAllSamples and GetParameterValueSampleProviders only serve
 * names found in that dictionary, so before the first read they return empty lists. The buffer is
 * read-only, and appending samples is not supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CsvHelper.Configuration;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.TextDataLog
{
    [ExcludeFromCodeCoverage]
    public class CsvDataLogBuffer : DataLogBuffer
    {
        /// <summary>
        /// Each column is keyed under this device name built from an empty string, so every
        /// ToolParameterName made here differs only by its parameter name.
        /// </summary>
        private static DeviceName DefaultDeviceName = new DeviceName(string.Empty);

        public const string Extension = ".csv";

        public const string TmdExtension = ".tmd";

        private readonly Action<string> _informUser;
        private Dictionary<ToolParameterName, DataLogParameterDescriptor> _dataLogParamDescriptors = new Dictionary<ToolParameterName, DataLogParameterDescriptor>();

        /// <summary>
        /// Stays at DateTime.MaxValue until DataLogParameterDescriptors has read the file, and is
        /// then set to the reader's StartTime.
        /// </summary>
        private DateTime _originalStartTime = DateTime.MaxValue;

        public CsvDataLogBuffer(string filePath, CancellationToken cancellationToken, Action<Exception> onStorageFailure, Action<string> informUser) : base(onStorageFailure)
        {
            FilePath = filePath;
            _informUser = informUser;
        }

        public override DateTime OriginalStartTime => _originalStartTime;

        public override string FilePath { get; }

        /// <summary>
        /// Reports time-stamped data when the start date differs from the base class's
        /// DataLogMinDate.
        /// </summary>
        public override bool IsDateTimeStampedData => OriginalStartTime.Date.Equals(DataLogMinDate) == false;

        public override IEnumerable<IDataLogParameterDescriptor> DataLogParameterDescriptors
        {
            get
            {
                // The dictionary is rebuilt on every read of this property, so each read reopens
                // and rescans the file and replaces the names the sample methods look up.
                _dataLogParamDescriptors = new Dictionary<ToolParameterName, DataLogParameterDescriptor>();

                try
                {
                    var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        MissingFieldFound = null
                    };

                    using (var reader = new CsvDataLogFileReader(FilePath))
                    {
                       
                        // One descriptor is built per name the reader reports, with its data type
                        // taken from the reader and fixed read-only communication settings; a null
                        // name becomes an empty parameter name.
                        foreach (string name in reader.ParameterNames)
                        {
                            IDataTypeDescriptor typeDescriptor = reader.GetTypeDescriptor(name);

                            var toolParameterName = new ToolParameterName(DefaultDeviceName, new ParameterName(name != null ? name : ""));

                            var pd = new ParameterDescriptor(toolParameterName.ParameterName.DisplayName,
                                new CommunicationProperties(0, 0, 0), 0, AccessType.ReadOnly, false, typeDescriptor);

                            var desc = new DataLogParameterDescriptor(toolParameterName, pd, toolParameterName.ToString(), pd.Units);

                            // Dictionary.Add throws if two columns produce the same
                            // ToolParameterName; the catch below then reports the error, and the
                            // columns added so far are still returned.
                            _dataLogParamDescriptors.Add(toolParameterName, desc);
                        }

                        // The times are taken only after every column has been added, so a failure
                        // partway through leaves the earlier start and update times in place.
                        _originalStartTime = reader.StartTime;
                        LastUpdateTime = reader.LastUpdateTime;

                        if (reader.HasDuplicateNames)
                        {
                            _informUser("Duplicate parameter names exist in the file. Subsequent names will contain a numbered suffix.");
                        }
                    }
                }
                catch (Exception e)
                {
                    // On failure the user sees the file name and the exception message, and the
                    // getter returns whatever descriptors were added before the error.
                    ReportGeneralError(e.Message);
                }

                return _dataLogParamDescriptors.Values;
            }
        }

        public override IEnumerable<ParameterValueSample> GetAllSamples(ToolParameterName toolParameterName)
        {
            var valueList = new List<ParameterValueSample>();
            CsvDataLogFileReader reader = null;
           
            try
            {
                // Names not found by the last descriptor read return an empty list without opening
                // the file.
                if (!_dataLogParamDescriptors.ContainsKey(toolParameterName))
                {
                    return valueList;
                }

                // The reader is opened only for this call and is disposed in the finally block,
                // even after a failure.
                reader = new CsvDataLogFileReader(FilePath);
                CsvValueEnumerator valueEnumerator = new CsvValueEnumerator(reader, _dataLogParamDescriptors[toolParameterName]);

                while (valueEnumerator.MoveNext())
                {
                    if (valueList.Count > 0)
                    {
                        // Each sample is compared with the last sample kept, not with the one read
                        // just before it. For times 1, 3, 2, 4 the 2 is skipped with one message
                        // and 1, 3, 4 are kept; every skipped sample raises its own message.
                        if (valueEnumerator.Current.Time < valueList[valueList.Count - 1].Time)
                        {
                            _informUser("Error reading sample in: " + Path.GetFileName(FilePath)
                                + ".\nParameter: " + toolParameterName.ParameterName.DisplayName
                                + "\n\nSamples are not in chronilogical order. Some samples will be skipped.");
                            continue;  //We do not want samples out of order
                        }
                    }
                    valueList.Add(valueEnumerator.Current);
                }

                // warn the user if the reported sample count doesn't match the number of valid samples
                if (reader.ReportedSampleCount > 0 && reader.ReportedSampleCount != valueList.Count)
                {
                    // Runs only when the file states a positive count. A stated 4 against 3
                    // samples kept, for example after an out-of-order skip, gives this warning; a
                    // count of zero or less is never checked.
                    _informUser("Sample count field does not match the number of samples for " + toolParameterName.ParameterName.DisplayName + "." +
                    "\n\nCheck to make sure the file is formatted correctly and that all samples are included.");
                }

            }
            catch (Exception e)
            {
                // The samples read before the exception are still returned.
                _informUser("Error reading sample in: " + Path.GetFileName(FilePath)
                    + ".\nParameter: " + toolParameterName.ParameterName.DisplayName + "\n\n" + e.Message);
            }
            finally
            {
                reader?.Dispose();
            }

            return valueList;
        }

        public override List<IParameterValueSampleProvider> GetParameterValueSampleProviders(DateTime startTime, TimeSpan duration, string dataLogSourceName, TimeSpan overlayShift,
            ToolParameterName[] plotNames, List<IParameterValueSampleProvider> chartedSampleProviders)
        {
            var sampleProviders = new List<IParameterValueSampleProvider>();

            try
            {
                // One reader is shared by every enumerator made here and is not disposed in this
                // method, because the returned providers keep reading through those enumerators.
                CsvDataLogFileReader reader = new CsvDataLogFileReader(FilePath);
                Dictionary<ToolParameterName, CsvValueEnumerator> valueEnumerators = new Dictionary<ToolParameterName, CsvValueEnumerator>();

                // The first pass makes an enumerator for each requested name that has a
                // descriptor; names without one are skipped in both passes.
                foreach (ToolParameterName name in plotNames)
                {
                    if (_dataLogParamDescriptors.ContainsKey(name))
                    {
                        valueEnumerators.Add(name, new CsvValueEnumerator(reader, _dataLogParamDescriptors[name]));
                    }
                }

                foreach (ToolParameterName name in plotNames)
                {
                    if (_dataLogParamDescriptors.ContainsKey(name))
                    {
                        CsvValueEnumerator valueEnumerator = valueEnumerators[name];
                        // Providers follow the order of plotNames, each limited to the window from
                        // startTime to startTime + duration and carrying the overlay shift and
                        // source name.
                        sampleProviders.Add(new DataLogBufferValueSampleProvider(valueEnumerator, valueEnumerator.DataLogParameterDescriptor, dataLogSourceName, overlayShift, startTime,
                            startTime + duration));
                    }
                }
            }
            catch (Exception e)
            {
                // If the first pass fails, the list is still empty; if the second pass fails, the
                // providers added before the error are returned.
                ReportGeneralError(e.Message);
            }

            return sampleProviders;
        }

        private void ReportGeneralError(string message)
        {
            _informUser("Error reading file: " + Path.GetFileName(FilePath) + ".\n\n" + message);
        }

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            // Samples cannot be appended; this buffer only reads from its file.
            throw new NotSupportedException();
        }
    }
}
