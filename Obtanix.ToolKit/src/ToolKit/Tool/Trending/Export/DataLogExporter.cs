/*
 * Runs one export. Export writes the header, rewinds the sample providers, hands each set of
 * samples to the formatter and then finishes the output. EnumerateSamples serves both the export
 * and the SampleCount pass, and builds one dictionary of samples per row. In common-time mode it
 * steps every provider together from the earliest sample time. Otherwise it advances each provider
 * on its own times. Every sample time is moved by its provider's OverlayShift, and cancellation is
 * checked once per row before the row is handed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending.Export
{
    public class DataLogExporter
	{
        private readonly ExportDescriptor _exportDescriptor;
        private readonly Stream _stream;
        private IDataLogExportFormatter _dataLogExportFormatter;
        /// <summary>
        /// When true, every row uses one shared time stepped across all providers; when false, each
        /// provider advances on its own times.
        /// </summary>
        private bool _useCommonTimeColumn;
		private IProgress<int> _progress;
		private int _progressCount;
		private CancellationToken _cancelToken;
		private int _totalSampleCount;


        public DataLogExporter(ExportDescriptor exportDescriptor, Stream stream,  IDataLogExportFormatter dataLogExportFormatter, 
			bool useCommonTimeColumn, CancellationToken cancelToken, IProgress<int> progress)
		{
            _exportDescriptor = exportDescriptor;
            _stream = stream;
            _dataLogExportFormatter = dataLogExportFormatter;
            _useCommonTimeColumn = useCommonTimeColumn;
			_progress = progress;
			_cancelToken = cancelToken;
		}

		/// <summary>
		/// Counts by running the same enumeration as an export, after rewinding the providers. The
		/// result is cached, but zero means not yet counted, so an empty log is recounted on every
		/// read.
		/// </summary>
		public int SampleCount
		{
			get
			{
				if(_totalSampleCount == 0)
				{
					_exportDescriptor.ResetParameterValueSampleProviders();
					_totalSampleCount = GetSampleCount(_exportDescriptor);
				}
				return _totalSampleCount;
			}
		}

        public void Export()
        {
            _dataLogExportFormatter.WriteHeader(_stream, _exportDescriptor);
            // The providers are cursors, so rewinding here undoes any reading done by SampleCount
            // or an earlier export before rows are written.
            _exportDescriptor.ResetParameterValueSampleProviders();
            WritePlots();
            _dataLogExportFormatter.FinishWriting();
        }

		private void WritePlots()
		{
			EnumerateSamples(_exportDescriptor.ParameterValueSampleProviders, (parameterValueSamples) =>
			{
				_dataLogExportFormatter.WritePlotData(_exportDescriptor, parameterValueSamples);
				// Progress counts individual values, not rows: a row holding three providers'
				// samples adds three.
				_progressCount += parameterValueSamples.Count;
				ReportProgress();
			});
			// A final report delivers the exact total, which ReportProgress skips unless it lands
			// on a multiple of 1000.
			_progress.Report(_progressCount);
		}

		private int GetSampleCount(ExportDescriptor exportDescriptor)
		{
			int sampleCount = 0;

			EnumerateSamples(exportDescriptor.ParameterValueSampleProviders, (parameterValueSamples) =>
			{
				sampleCount += parameterValueSamples.Count;
			});

			return sampleCount;
		}


		private void EnumerateSamples(List<IParameterValueSampleProvider> parameterValueSampleProviders,
			Action<Dictionary<DataLogParameterDescriptor, ParameterValueSample>> samplesEnumerated)
		{
			bool endOfSampleData;
			endOfSampleData = parameterValueSampleProviders.All(vsp => vsp.EndOfDataReached);
			Dictionary<DataLogParameterDescriptor, ParameterValueSample> parameterValueSamples = new Dictionary<DataLogParameterDescriptor, ParameterValueSample>();

			if (_useCommonTimeColumn)
			{
				DateTime currentSampleTime = GetFirstSampleTime(parameterValueSampleProviders);
				while (!endOfSampleData)
				{
					foreach (var sampleProvider in parameterValueSampleProviders)
					{
						var paramValueSample = sampleProvider.GetParameterValueSampleFor(currentSampleTime);
						// Dictionary.Add throws on a repeated key, so no two providers may share a
						// descriptor.
						parameterValueSamples.Add(sampleProvider.DataLogParameterDescriptor, new ParameterValueSample((paramValueSample.Time + sampleProvider.OverlayShift), paramValueSample.Value));
					}

					_cancelToken.ThrowIfCancellationRequested();

					samplesEnumerated(parameterValueSamples);

					// The same dictionary is reused for every row, so the callback must use its
					// contents before it returns rather than keep the dictionary.
					parameterValueSamples.Clear();
					currentSampleTime = GetNextEarliestSampleTime(currentSampleTime, parameterValueSampleProviders);
					endOfSampleData = parameterValueSampleProviders.All(tve => tve.EndOfDataReached);
				}
			}
			else
			{
				// In this mode each provider keeps its own next time. A row holds only the
				// providers that have not yet reached their end, so one row can mix samples from
				// different times.
				Dictionary<IParameterValueSampleProvider, DateTime> nextSampleTime = new Dictionary<IParameterValueSampleProvider, DateTime>();

				foreach (var sampleProvider in parameterValueSampleProviders)
				{
					nextSampleTime.Add(sampleProvider, sampleProvider.FirstSampleTime);
				}

				while (!endOfSampleData)
				{
					foreach (var sampleProvider in parameterValueSampleProviders)
					{
						if (!sampleProvider.EndOfDataReached)
						{
							var paramValueSample = sampleProvider.GetParameterValueSampleFor(nextSampleTime[sampleProvider]);
							parameterValueSamples.Add(sampleProvider.DataLogParameterDescriptor, new ParameterValueSample((paramValueSample.Time + sampleProvider.OverlayShift), paramValueSample.Value));

							nextSampleTime[sampleProvider] = sampleProvider.GetNextSampleTime(GetResampledTime(nextSampleTime[sampleProvider]));
						}
					}

					_cancelToken.ThrowIfCancellationRequested();

					samplesEnumerated(parameterValueSamples);

					parameterValueSamples.Clear();
					endOfSampleData = parameterValueSampleProviders.All(tve => tve.EndOfDataReached);
				}
			}
		}

		private DateTime GetFirstSampleTime(List<IParameterValueSampleProvider> valueProviders)
		{
			List<DateTime> nextSampleTimes = new List<DateTime>();
			
			foreach(var provider in valueProviders)
            {
				if(!provider.EndOfDataReached)
				{
					nextSampleTimes.Add(provider.FirstSampleTime);
				}
            }

			if(nextSampleTimes.Count == 0)
			{
				// With every provider at its end there is no first time, so MaxValue is returned.
				return DateTime.MaxValue;
			}

			// Sorting and then taking the first item gives the earliest time, so the common column
			// starts at the earliest provider.
			nextSampleTimes.Sort((a, b) => a.CompareTo(b));
			return nextSampleTimes.First();
		}

		private DateTime GetNextEarliestSampleTime(DateTime lastSampleTime, List<IParameterValueSampleProvider> valueProviders)
		{
			List<DateTime> nextSampleTimes = new List<DateTime>();

			foreach (var provider in valueProviders)
			{
				if(!provider.EndOfDataReached)
				{
					nextSampleTimes.Add(provider.GetNextSampleTime(GetResampledTime(lastSampleTime)));
				}
			}

			if (nextSampleTimes.Count == 0)
			{
				return DateTime.MaxValue;
			}

			nextSampleTimes.Sort((a, b) => a.CompareTo(b));
			return nextSampleTimes.First();
		}

		/// <summary>
		/// With SampleRate 0, each step goes to the provider's very next time. Otherwise the time
		/// moves on by SampleRate seconds less one tick. With SampleRate 1, 10:00:00 becomes
		/// 10:00:00.9999999, so a sample exactly one second later still falls after the time
		/// passed.
		/// </summary>
		private DateTime GetResampledTime(DateTime dateTime)
		{
			if(_exportDescriptor.SampleRate == 0)
			{
				return dateTime;
			}

			return dateTime.AddSeconds(_exportDescriptor.SampleRate).AddTicks(-1);
		}

		private void ReportProgress()
		{
			int remainder;
			// Reports only when the running count is an exact multiple of 1000. A count that rises
			// by 3 per row goes 999 then 1002, so its first report comes at 3000.
			Math.DivRem(_progressCount, 1000, out remainder);
			if (remainder == 0)
			{
				_progress.Report(_progressCount);
			}
		}
	}
}
