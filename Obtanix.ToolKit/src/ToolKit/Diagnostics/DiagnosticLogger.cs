using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Obtanix.ToolKit.Diagnostics
{
    /// <summary>
    /// A trace listener that appends the trace to a log file, each line stamped with the time it
    /// was written. The file is opened at once, so a file another program holds fails here
    /// (IOException), not at the first trace.
    /// </summary>
    public class DiagnosticLogger : TextWriterTraceListener, IDiagnosticLogger
    {
        /// <summary>The log's file name in the application's data folder.</summary>
        public const string DiagnosticFileName = "Diagnostics.log";

        private bool _atLineStart = true;

        /// <exception cref="IOException">The file cannot be opened for writing.</exception>
        public DiagnosticLogger(string filePath)
            : base(new StreamWriter(new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read)), Path.GetFileName(filePath))
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public override void Write(string message)
        {
            if (_atLineStart)
            {
                base.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ", CultureInfo.InvariantCulture));
            }
            base.Write(message);
            _atLineStart = false;
        }

        public override void WriteLine(string message)
        {
            Write(message);
            base.WriteLine(string.Empty);
            _atLineStart = true;
        }
    }
}
