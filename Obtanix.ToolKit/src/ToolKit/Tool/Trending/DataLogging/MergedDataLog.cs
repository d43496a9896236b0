using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;
using Obtanix.ToolKit.Tool.Trending.TextDataLog;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// The data log of a data log source: one or more data log files (the tool's binary logs, or
    /// CSV and TMD text logs) read as one log, to be looked at; it logs nothing. Opening it again
    /// with other files keeps the parameter value logs (and so the plots) of the parameters the
    /// files still hold.
    /// </summary>
    public class MergedDataLog : DataLogBase
    {
        private readonly object _openLock = new object();

        private List<DataLogBuffer> _dataLogBuffers = new List<DataLogBuffer>();

        public MergedDataLog()
            : base(new DataLogBufferProvider(false))
        {
        }

        /// <summary>
        /// A log read from files cannot log.
        /// </summary>
        public override bool LoggingEnabled
        {
            get { return false; }
            set
            {
                if (value)
                {
                    throw new InvalidOperationException("A data log opened for reading does not log.");
                }
            }
        }

        /// <summary>
        /// The buffers of the files read, earliest first.
        /// </summary>
        public IReadOnlyList<DataLogBuffer> DataLogBuffers => _dataLogBuffers;

        /// <summary>
        /// How far the samples are moved in time (their source's time shift): the log's times and
        /// samples are those of the files moved by it.
        /// </summary>
        public TimeSpan TimeShift { get; set; }

        public override DateTime OriginalStartTime => DataLogBuffer == null ? base.OriginalStartTime : base.OriginalStartTime + TimeShift;

        public override DateTime LastUpdateTime => DataLogBuffer == null ? base.LastUpdateTime : base.LastUpdateTime + TimeShift;

        public override IEnumerable<ParameterValueSample> GetAllSamples(ToolParameterName toolParameterName)
        {
            return base.GetAllSamples(toolParameterName).Select(sample => sample.IsInvalid ? sample : new ParameterValueSample(sample.Time + TimeShift, sample.Value));
        }

        /// <summary>
        /// True for the extensions of the tool's binary data logs (.wlog, and the older .log).
        /// </summary>
        public static bool IsBinaryFile(string filePath)
        {
            var extension = Path.GetExtension(filePath) ?? string.Empty;
            return extension.Equals(".wlog", StringComparison.OrdinalIgnoreCase) || extension.Equals(".log", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The provider that reads a file of that kind: CSV and TMD files as text, others as the
        /// tool's binary logs.
        /// </summary>
        public static DataLogBufferProvider GetDataLogBufferProvider(string filePath)
        {
            var extension = Path.GetExtension(filePath) ?? string.Empty;
            if (extension.Equals(CsvDataLogBuffer.Extension, StringComparison.OrdinalIgnoreCase) || extension.Equals(CsvDataLogBuffer.TmdExtension, StringComparison.OrdinalIgnoreCase))
            {
                return new CsvDataLogProvider();
            }
            return new BinaryDataLogBufferProvider(false);
        }

        /// <summary>
        /// Reads the files in place of those read before. A file that cannot be read is named to
        /// informUser and left out; fileOpened is told of each file dealt with. Throws when none
        /// of the files can be read, or when cancelled (the log then keeps the files it had).
        /// </summary>
        public void Open(IEnumerable<string> filePaths, CancellationToken cancellationToken, Action<string> informUser, Action<string> fileOpened)
        {
            lock (_openLock)
            {
                var buffers = new List<DataLogBuffer>();
                try
                {
                    foreach (var filePath in filePaths.ToList())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        try
                        {
                            buffers.Add(GetDataLogBufferProvider(filePath).OpenReadOnlyDataLogBuffer(filePath, cancellationToken, informUser));
                        }
                        catch (Exception exception) when (!(exception is OperationCanceledException) && informUser != null)
                        {
                            informUser(string.Format("The data log file {0} could not be read: {1}", Path.GetFileName(filePath), exception.Message));
                        }
                        fileOpened?.Invoke(filePath);
                    }
                    if (buffers.Count == 0)
                    {
                        throw new InvalidDataException("None of the data log files could be read.");
                    }
                }
                catch
                {
                    foreach (var buffer in buffers)
                    {
                        buffer.Dispose();
                    }
                    throw;
                }

                _dataLogBuffers = buffers.OrderBy(buffer => buffer.OriginalStartTime).ToList();
                UseDataLogBuffer(_dataLogBuffers.Count == 1 ? _dataLogBuffers[0] : new MergedDataLogBuffer(_dataLogBuffers));
                SignalPropertyChanged(nameof(LastUpdateTime));
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            _dataLogBuffers = new List<DataLogBuffer>();
        }
    }
}
