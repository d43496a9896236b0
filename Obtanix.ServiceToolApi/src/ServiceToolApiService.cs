using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Obtanix.ServiceToolApi.Commands;

namespace Obtanix.ServiceToolApi
{
    /// <summary>
    /// The ToolKit API's end of a named pipe, for one client: Start opens an instance of the pipe
    /// named by the service's name (e.g. "ToolKit") and waits for a client. Connected is raised when
    /// one connects, CommandReceived for each command it sends (one line each, see CommandBase), and
    /// Disposed once, when the client goes or Dispose is called; the service then serves no one
    /// again. The events are raised on the synchronization context given; Reply sends a command back
    /// to the client with its result.
    /// </summary>
    public class ServiceToolApiService : IDisposable
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly SynchronizationContext _synchronizationContext;
        private NamedPipeServerStream _serverStream;
        private StreamWriter _streamWriter;
        private volatile bool _isConnected;
        private volatile bool _isDisposed;

        public ServiceToolApiService(string name, SynchronizationContext synchronizationContext)
        {
            PipeName = name;
            _synchronizationContext = synchronizationContext;
        }

        public event Action<ServiceToolApiService> Connected;

        public event Action<ServiceToolApiService> Disposed;

        public event Action<ServiceToolApiService, CommandBase> CommandReceived;

        public string PipeName { get; }

        /// <summary>
        /// The pipe instance is open when Start returns, so a client can connect at once.
        /// </summary>
        public void Start()
        {
            _serverStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            _streamWriter = new StreamWriter(_serverStream, Utf8);
            new Thread(Run) { Name = "ServiceToolApi " + PipeName, IsBackground = true }.Start();
        }

        /// <summary>
        /// Dropped when no client is connected; a failed send is only traced.
        /// </summary>
        public void Reply(CommandBase command)
        {
            if (!_isConnected || _isDisposed)
            {
                return;
            }

            try
            {
                command.Send(_streamWriter);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Trace.WriteLine($"Error in ToolKit API named pipe: {e.Message}");
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _isConnected = false;
            try
            {
                _serverStream?.Dispose();
            }
            catch (IOException)
            {
                // The client had gone already.
            }

            Disposed?.Invoke(this);
        }

        private void Run()
        {
            try
            {
                _serverStream.WaitForConnection();
                if (!_isDisposed)
                {
                    _isConnected = true;
                    Post(() => Connected?.Invoke(this));
                    var reader = new StreamReader(_serverStream, Utf8);
                    string line;
                    while (!_isDisposed && (line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            var command = CommandBase.Read(line);
                            Post(() => CommandReceived?.Invoke(this, command));
                        }
                        catch (Exception e) when (e is FormatException || e is System.Runtime.Serialization.SerializationException)
                        {
                            Trace.WriteLine($"ToolKit API: a line that is no command was ignored: {e.Message}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Also the pipe closed under the reader by Dispose.
                Trace.WriteLine($"Error in ToolKit API named pipe: {e.Message}");
            }

            // The end of the stream: the client has gone (or the service was disposed).
            Post(Dispose);
        }

        private void Post(Action action)
        {
            _synchronizationContext.Post(state => action(), null);
        }
    }
}
