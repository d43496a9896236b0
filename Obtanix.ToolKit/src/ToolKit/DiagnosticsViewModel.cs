using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Obtanix.ToolKit.Diagnostics;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The application's diagnostics log (IDiagnosticLogger) as text: the log file as it stands
    /// when the text is first read, followed by every line traced after, stamped as the log
    /// stamps them. It follows the trace from construction until Dispose.
    /// </summary>
    public class DiagnosticsViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly object _textLock = new object();
        private readonly IDiagnosticLogger _diagnosticLogger;
        private readonly FollowingListener _listener;
        private IUserInteraction _userInteraction;
        private StringBuilder _text;
        private bool _atLineStart = true;

        public DiagnosticsViewModel(IDiagnosticLogger diagnosticLogger)
        {
            _diagnosticLogger = diagnosticLogger;
            _listener = new FollowingListener(this);
            Trace.Listeners.Add(_listener);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The log; read from the file on the first call (a file that cannot be read is reported
        /// and shows as empty).
        /// </summary>
        public string DiagnosticsText
        {
            get
            {
                lock (_textLock)
                {
                    if (_text == null)
                    {
                        _text = new StringBuilder(ReadLog());
                    }
                    return _text.ToString();
                }
            }
        }

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(_listener);
            _listener.Dispose();
        }

        private string ReadLog()
        {
            // What the logger still holds is written out first, so the file has every line traced
            // so far.
            (_diagnosticLogger as TraceListener)?.Flush();
            try
            {
                // The logger keeps the file open for writing, so it is shared for reading and
                // writing.
                using (var stream = new FileStream(_diagnosticLogger.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                _userInteraction?.DisplayError(ToolKitApplication.ProductName, "The diagnostics log cannot be read: " + exception.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Lines traced before the text is first read are in the file; only later ones are added.
        /// </summary>
        private void Append(string message, bool endsLine)
        {
            lock (_textLock)
            {
                if (_text == null)
                {
                    return;
                }
                if (_atLineStart)
                {
                    _text.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ", CultureInfo.InvariantCulture));
                }
                _text.Append(message);
                if (endsLine)
                {
                    _text.AppendLine();
                }
                _atLineStart = endsLine;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DiagnosticsText)));
        }

        private class FollowingListener : TraceListener
        {
            private readonly DiagnosticsViewModel _owner;

            public FollowingListener(DiagnosticsViewModel owner)
            {
                _owner = owner;
            }

            public override void Write(string message)
            {
                _owner.Append(message, false);
            }

            public override void WriteLine(string message)
            {
                _owner.Append(message, true);
            }
        }
    }
}
