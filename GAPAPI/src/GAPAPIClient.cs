/*
 * Connects to the named pipe of one GAP process and turns each public call into a command line,
 * with its reply matched back by Id. Each public method builds a command and awaits SendAsync,
 * which gives it a fresh Id, registers a completion source in _pendingCommands and writes the
 * line. The reply loop, started in the constructor, parses each incoming line with CommandFactory
 * and completes the source registered under the reply's Id. _pendingCommands is shared between the
 * callers' threads and that loop. When the pipe ends or a read fails, every pending call fails
 * with an IOException, and Closed is raised unless Dispose caused it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GAPAPI
{
    /// <summary>
    /// Client end of the GAPAPI-&lt;pid&gt; named pipe that GAPAPIService opens in a GAP process.
    /// Each call sends one command and completes when the reply with the same Id comes back.
    /// </summary>
    public class GAPAPIClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipeStream;
        private readonly StreamReader _streamReader;
        private readonly StreamWriter _streamWriter;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly int _connectionTimeout;
        private readonly CommandFactory _commandFactory = new CommandFactory();
        /// <summary>
        /// Each entry is removed exactly once, by TryRemove in the reply loop, in SendAsync after a
        /// failed write, or in the closing sweep, so no completion source is completed twice; a
        /// reply whose Id has no entry is dropped.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<CommandBase>> _pendingCommands = new ConcurrentDictionary<int, TaskCompletionSource<CommandBase>>();
        /// <summary>
        /// Interlocked.Increment gives concurrent callers distinct Ids, starting at 1.
        /// </summary>
        private int _lastCommandId;
        /// <summary>
        /// Read on the reply loop's thread; it tells a Dispose apart from GAP closing the pipe,
        /// which silences the trace and Closed.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// Raised through the synchronization context when the GAP process closes the connection;
        /// not raised by Dispose.
        /// </summary>
        public event Action Closed;

        private GAPAPIClient(NamedPipeClientStream pipeStream, int connectionTimeout, SynchronizationContext synchronizationContext)
        {
            _pipeStream = pipeStream;
            _connectionTimeout = connectionTimeout;
            _synchronizationContext = synchronizationContext;
            _streamReader = new StreamReader(pipeStream, Encoding.UTF8);
            _streamWriter = new StreamWriter(pipeStream, Encoding.UTF8);
            // Started before any command can be sent, so every reply has a reader; the task is not
            // awaited and ends when the pipe does.
            Task.Run(ReadRepliesAsync);
        }

        /// <summary>
        /// Returns null when the process offers no GAP API pipe within the connection timeout.
        /// </summary>
        public static GAPAPIClient Create(Process process, int processId, int connectionTimeout, SynchronizationContext synchronizationContext)
        {
            var pipeStream = new NamedPipeClientStream(".", $"GAPAPI-{processId}", PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                // Blocks for at most connectionTimeout milliseconds.
                pipeStream.Connect(connectionTimeout);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                // The unconnected pipe is released here because no client will own it; the caller
                // only sees null.
                pipeStream.Dispose();
                return null;
            }
            return new GAPAPIClient(pipeStream, connectionTimeout, synchronizationContext);
        }

        /// <summary>
        /// FAILED when GAP does not answer within the connection timeout: under Mono the pipe
        /// connects even while GAP is serving another client, and GAP answers only after that one.
        /// </summary>
        public async Task<Result> InitializeAsync()
        {
            // Not awaited yet, so that it can race the delay below; with a timeout of 2000, no
            // reply within 2 s yields FAILED.
            var reply = SendAsync(new InitializeCommand { ApiVersion = GAPAPIService.CurrentApiVersion });
            if (await Task.WhenAny(reply, Task.Delay(_connectionTimeout)) != reply)
            {
                return new Result { ResultCode = ResultCode.FAILED, Details = "GAP did not answer." };
            }
            // Rethrows the IOException if the connection closed before the reply came.
            return (await reply).Result;
        }

        public async Task<StringResult> GetProjectFileNameAsync()
        {
            // SendAsync returns the reply as the request's own type, so its Value can be read
            // directly.
            var reply = await SendAsync(new GetProjectFileNameCommand());
            return new StringResult { Result = reply.Result, Value = reply.Value };
        }

        public async Task<BooleanResult> GetIsLoadingProjectAsync()
        {
            var reply = await SendAsync(new GetIsLoadingProjectCommand());
            return new BooleanResult { Result = reply.Result, Value = reply.Value };
        }

        public async Task<Result> GoToFieldAsync(string fullFieldName, bool openFieldEditor)
        {
            return (await SendAsync(new GoToFieldCommand { FullFieldName = fullFieldName, OpenFieldEditor = openFieldEditor })).Result;
        }

        public async Task<Result> GoToBlockAsync(string blockName)
        {
            return (await SendAsync(new GoToBlockCommand { BlockName = blockName })).Result;
        }

        public async Task<StringArrayResult> GetBlockInputFieldsAsync(string blockName)
        {
            var reply = await SendAsync(new GetBlockInputFieldsCommand { BlockName = blockName });
            return new StringArrayResult { Result = reply.Result, Value = reply.Value };
        }

        public async Task<StringResult> GetBlockNameAsync(string fullFieldName)
        {
            var reply = await SendAsync(new GetBlockNameCommand { FullFieldName = fullFieldName });
            return new StringResult { Result = reply.Result, Value = reply.Value };
        }

        public async Task<InputValueResult> GetInputValueAsync(string fullInputFieldName)
        {
            var reply = await SendAsync(new GetInputValueCommand { FullInputFieldName = fullInputFieldName });
            return new InputValueResult { Result = reply.Result, Value = reply.Value, HasInvertBubble = reply.HasInvertBubble };
        }

        public async Task<BlockPropertiesResult> GetBlockPropertiesAsync(string blockName)
        {
            var reply = await SendAsync(new GetBlockPropertiesCommand { BlockName = blockName });
            return new BlockPropertiesResult { Result = reply.Result, Value = reply.Value };
        }

        public async Task<Result> ShowGapAsync()
        {
            return (await SendAsync(new ShowGapCommand())).Result;
        }

        public async Task<Result> CloseAsync()
        {
            return (await SendAsync(new CloseCommand())).Result;
        }

        public void Dispose()
        {
            // Set before the pipe is disposed, so that the read this makes fail in the reply loop
            // is seen as a Dispose.
            _isDisposed = true;
            _pipeStream.Dispose();
        }

        private async Task<T> SendAsync<T>(T command) where T : CommandBase
        {
            command.Id = Interlocked.Increment(ref _lastCommandId);
            // Continuations run asynchronously, so TrySetResult on the reply loop does not run the
            // caller's code inline and stall the reading of further replies.
            var reply = new TaskCompletionSource<CommandBase>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before the line is written, so a reply that comes back at once still
            // finds its entry.
            _pendingCommands[command.Id] = reply;
            try
            {
                command.Send(_streamWriter);
            }
            catch
            {
                // A command that never went out is unregistered, then the write error reaches the
                // caller.
                _pendingCommands.TryRemove(command.Id, out _);
                throw;
            }
            // CommandFactory picks the reply's type from the name on its line, so this cast holds
            // when GAP replies with the type it was sent.
            return (T)await reply.Task;
        }

        private async Task ReadRepliesAsync()
        {
            try
            {
                string line;
                // ReadLineAsync returns null when GAP closes its end of the pipe.
                while ((line = await _streamReader.ReadLineAsync()) != null)
                {
                    // A line naming no known command throws, which ends the loop and closes the
                    // client the same way as a broken pipe.
                    var reply = _commandFactory.CreateCommand(line);
                    if (_pendingCommands.TryRemove(reply.Id, out var pending))
                    {
                        pending.TrySetResult(reply);
                    }
                }
            }
            catch (Exception e)
            {
                // After Dispose the failing read is expected, so nothing is traced.
                Trace.WriteLineIf(!_isDisposed, $"Error in GAP API named pipe: {e}");
            }

            foreach (var id in _pendingCommands.Keys)
            {
                // TryRemove guards against SendAsync removing the same entry after a failed write.
                if (_pendingCommands.TryRemove(id, out var pending))
                {
                    pending.TrySetException(new IOException("The GAP API connection is closed."));
                }
            }

            // Only a close from the GAP side raises Closed.
            if (!_isDisposed)
            {
                if (_synchronizationContext != null)
                {
                    // Posting runs the handlers on the caller's context, for example a UI thread;
                    // without one they run on the reply loop's thread.
                    _synchronizationContext.Post(state => Closed?.Invoke(), null);
                }
                else
                {
                    Closed?.Invoke();
                }
            }
        }
    }
}
