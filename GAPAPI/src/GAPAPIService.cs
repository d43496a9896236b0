/*
 * Serves commands over a named pipe whose name holds the current process id. Start runs a loop
 * that waits for a client, raises Connected, and then reads UTF-8 lines, turning each into a
 * command through CommandFactory and raising CommandReceived on the thread pool. Handlers answer
 * through Reply, which writes under a lock shared with stream teardown. When a connection ends the
 * streams are torn down, Disposed is raised, and the loop opens a new pipe until Dispose clears
 * the running flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
namespace GAPAPI
{
    public class GAPAPIService : IDisposable
    {
        public const int CurrentApiVersion = 2;

        private Thread _serviceThread;
        private NamedPipeServerStream _serverStream;
        private readonly string _pipeName;
        private StreamReader _streamReader;
        private StreamWriter _streamWriter;
        /// <summary>
        /// Volatile because Dispose clears it from another thread while Run reads it.
        /// </summary>
        private volatile bool _isRunning;
        public event Action<GAPAPIService, CommandBase> CommandReceived;
        public event Action<GAPAPIService> Connected;
        public event Action<GAPAPIService> Disposed;
        private readonly CommandFactory _commandFactory = new CommandFactory();
        private readonly object _writeLock = new object();

        public GAPAPIService()
        {
            // One pipe name per process, for example "GAPAPI-1234" for process 1234.
            _pipeName = $"GAPAPI-{Process.GetCurrentProcess().Id}";
        }

        public void Dispose()
        {
            // Cleared before teardown so that the loop, after its finally block runs, does not
            // open a new pipe.
            _isRunning = false;
            DisconnectAndDisposeStreams();
            _serviceThread?.Join(5000);
            _serviceThread = null;
        }

        public void Start()
        {
            _isRunning = true;
            _serviceThread = new Thread(Run)
            {
                Name = "NamedPipeService Run",
                IsBackground = true
            };
            _serviceThread.Start();
        }

        /// <summary>
        /// Sends nothing if no client is connected. The lock keeps teardown from disposing the
        /// writer in the middle of a send, and write errors are traced rather than thrown to the
        /// handler.
        /// </summary>
        public void Reply(CommandBase command)
        {
            lock (_writeLock)
            {
                if (_serverStream != null && _serverStream.IsConnected)
                {
                    try
                    {
                        command.Send(_streamWriter);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine($"Error in GAP API named pipe: {e}");
                    }
                }
            }
        }

        /// <summary>
        /// Because this is async void, the dedicated thread runs only until the first await; later
        /// iterations continue on thread-pool threads.
        /// </summary>
        private async void Run()
        {
            while (_isRunning)
            {
                try
                {
                    // Byte mode with asynchronous options, so the awaits below do not block a
                    // thread while idle.
                    _serverStream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await _serverStream.WaitForConnectionAsync();
                    _streamReader = new StreamReader(_serverStream, Encoding.UTF8);
                    _streamWriter = new StreamWriter(_serverStream, Encoding.UTF8);
                    // Raised once per accepted client, before any command is read.
                    Connected?.Invoke(this);
                    while (_serverStream != null && _serverStream.IsConnected)
                    {
                        var commandString = await _streamReader.ReadLineAsync();
                        if (null != commandString)
                        {
                            var command = _commandFactory.CreateCommand(commandString);
                            // Handlers run off the read loop so that reading continues while they
                            // work, which means commands can be handled at the same time and
                            // finish out of order.
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                CommandReceived?.Invoke(this, command);
                            });
                        }
                        else
                        {
                            // End of stream: the client has gone (Mono keeps IsConnected true).
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"Error in GAP API named pipe: {e}");
                }
                finally
                {
                    // Runs after every connection, whether it ended normally or with an error, so
                    // Disposed fires per connection and not only on Dispose.
                    DisconnectAndDisposeStreams();
                    Disposed?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Called from both Dispose and Run, so it may run twice; the null checks make the second
        /// call do nothing. Setting the fields to null lets Reply and the read loop see that no
        /// stream is present, and any error during teardown is ignored.
        /// </summary>
        private void DisconnectAndDisposeStreams()
        {
            lock (_writeLock)
            try
            {
                if (_serverStream != null && _serverStream.IsConnected)
                    _serverStream.Disconnect();
                _serverStream?.Dispose();
                _serverStream = null;
                _streamReader?.Dispose();
                _streamReader = null;
                _streamWriter?.Flush();
                _streamWriter?.Dispose();
                _streamWriter = null;
            }
            catch
            {
                // ignored
            }
        }


    }
}
