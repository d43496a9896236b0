/*
 * Steps through one parameter's values in a CSV log. Each value is read from whichever row the
 * given CsvDataLogFileReader is on, in the column named by the parameter's display name, so the
 * position lives in the reader. A sample with MaxValue time marks the end.
 */
using System;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.TextDataLog;

namespace Obtanix.ToolKit.Tool.Trending.TextDataLog
{
	internal class CsvValueEnumerator : IParameterValueSampleEnumerator
	{
		private CsvDataLogFileReader _csvDataLogReader;
		private ParameterValueSample _currentSample;

		public CsvValueEnumerator(CsvDataLogFileReader csvDataLogReader, DataLogParameterDescriptor descriptor)
        {
			_csvDataLogReader = csvDataLogReader;
			DataLogParameterDescriptor = descriptor;
			_currentSample = _csvDataLogReader.GetCurrentSample(DataLogParameterDescriptor.Name.ParameterName.DisplayName);
        }

		public void Dispose()
		{
			_csvDataLogReader = null;
		}

		public ParameterValueSample Current
		{
			get { return _currentSample; }
		}

        public DataLogParameterDescriptor DataLogParameterDescriptor { get; private set; }

		public bool MoveNext()
		{		
			var latest = _csvDataLogReader.GetCurrentSample(DataLogParameterDescriptor.Name.ParameterName.DisplayName);
			// If the reader's row already holds a later time than the cached sample, the reader
			// has moved on, so that row is taken without reading. A MaxValue time means the lookup
			// failed, and enumeration ends.
			if (_currentSample.Time < latest.Time)
			{
				_currentSample = latest;
				return _currentSample.Time != DateTime.MaxValue;
			}

			// Otherwise this advances the reader one row. Before the first call the cached time is
			// MinValue, so the first MoveNext reads the first data row.
			var moveNextResult = _csvDataLogReader.ReadNextRecord();
			if(moveNextResult)
			{
				_currentSample = _csvDataLogReader.GetCurrentSample(DataLogParameterDescriptor.Name.ParameterName.DisplayName);
			}
			return moveNextResult;
        }

        public void Reset()
        {
            _csvDataLogReader.Reset();
            _currentSample = _csvDataLogReader.GetCurrentSample(DataLogParameterDescriptor.Name.ParameterName.DisplayName);
        }
    }
}
