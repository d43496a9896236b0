using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Utility;
using Obtanix.VxService.Commands;


namespace Obtanix.VxService.Tcp
{
    /// <summary>
    /// Control the Master-Slave communications.   This class uses a reader to read data from the master.
    /// </summary>
    public class Connection : IReaderListener
    {
        private readonly Reader _reader;
        private readonly object _mutex = new object();
        private readonly Stream _output;
        private readonly Stream _input;
        private readonly Utility.Timer _timeoutTimer;
        private readonly PriorityQueue<Commands.Command> _unsentCommands = new PriorityQueue<Commands.Command>();
        private readonly Queue<Commands.Command> _sentCommands = new Queue<Commands.Command>(); // Commands for which we are waiting a reply.
        /// <summary>
        /// With a limit of 1, replies are matched by order alone. Raising this limit requires that
        /// the device answers strictly in send order.
        /// </summary>
        private const int RequestCountLimit = 1;  // Some stacks are in a rush to get data back to us so we need to low limit this.
        private bool _isDisposed;
        private bool _allowSlowReplies;
        private SynchronizationContext _synchronizingObject;  // The synchronization context to synchronize ourselves with.
        public event Action CommunicationFailed;    // Indicate to the client that the link is broken. 

        /// <summary>
        /// Create a connection given a socket.
        /// </summary>
        public Connection(Socket socket)
        {
            _synchronizingObject = SynchronizationContextProvider.Singleton.Context;

            // The true argument makes the stream own the socket. Closing the streams in Dispose
            // therefore closes the socket.
            var networkStream = new NetworkStream(socket, true);
            _input = networkStream;

            // Buffered streams combine multiple write operations into a single packet, to pass to the
            // operating system for less total tcp/ip overhead (and complexity and processing.)
            _output = new BufferedStream(networkStream);
            _reader = new Reader(_input, this);

            _timeoutTimer = new Obtanix.Utility.Timer(TimeoutTimerElapsed, TimeoutTimerException, _synchronizingObject);
            // This is a polling period, not a per-command deadline. Each command decides whether
            // it has timed out, and the timer is restarted after every check.
            _timeoutTimer.Interval = 3000;  // Time out after 3 seconds
            _timeoutTimer.Start();
        }

        public void Dispose()
        {
            lock (_mutex)
            {
                if (_isDisposed)
                {
                    // Multiple sources can cause this to dispose;
                    // this is fine, but only do it once.
                    return;
                }

                _timeoutTimer.Dispose();
                _sentCommands.Clear();
                _unsentCommands.Clear();
                _reader.Dispose();

                _isDisposed = true;

                // Handlers are cleared so that no failure is signalled after disposal.
                CommunicationFailed = null;
                _synchronizingObject = null;

                // Ignore all IO exceptions that may happen when trying to close the
                // output buffer, since the device may have been disconnected.
                try
                {
                    _output.Close();
                }
                catch (IOException)
                {
                    //we're closing the socket and stream, we don't care about any exceptions 
                    //on flushing the data.
                }

                _input.Close();
            }
        }

        public static Connection CreateConnection(Socket socket)
        {
            return new Connection(socket);
        }

        /// <summary>
        /// Submit a command with default priority.
        /// </summary>
        public void Send(Commands.Command command)
        {
            // 250 is the default priority passed to the priority queue.
            Send(command, 250);
        }

        /// <summary>
        /// Send a command with specific priority.
        /// </summary>
        public void Send(Commands.Command command, int priority)
        {
            lock (_mutex)
            {
                if (_isDisposed)
                {
                    Trace.WriteLine(GetType() + ".Send() called after dispose().");
                    return;
                }

                try
                {
                    // A command is written immediately only while fewer than RequestCountLimit
                    // replies are outstanding. Otherwise it waits in _unsentCommands.
                    if (HasRoomForMore())
                    {
                        SendNow(command);
                    }
                    else
                    {
                        _unsentCommands.Enqueue(command, priority);
                    }
                }
                catch (IOException e)
                {
                    System.Diagnostics.Trace.WriteLine(GetType() + ".send( ) failure: " + e.Message);
                    SignalCommunicationFailed();
                }
            }
        }

        /// <summary>Abort this command, and remove it if it's in the queue.</summary>
        public void Abort(Commands.Command command)
        {
            // Aborting a command that is already on the wire only marks it. SendNow skips aborted
            // commands that are still queued.
            if (command.IsAborted)
            {
                return;
            }

            _unsentCommands.Remove(command);
            command.Abort();
        }

        /// <summary>If true, we allow the slave a very long amount of time to reply while waiting: only
        /// use this for things like firmware uploads, when it is expected
        /// to take awhile.</summary>
        public bool AllowSlowReplies
        {
            get { return _allowSlowReplies; }
            set { _allowSlowReplies = value; }
        }

        public string CommunicationStatistics
        {
            get { return string.Empty; }
        }

        public int TotalErrorCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Indicates whether this connection manager is the owner of the underlying 
        /// communication link.
        /// </summary>
        public bool IsOwner
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True iff there are requests out waiting for replys.
        /// </summary>
        public bool HasPendingCommands
        {
            get { return _sentCommands.Count > 0; }
        }

        /// <summary>
        /// Process text received from the Reader.
        /// </summary>
        public void AcceptString(string str)
        {
            lock (_mutex)
            {
                if (_sentCommands.Count > 0)
                {
                    var command = _sentCommands.Peek();
                    var isMoreDateAvailable = _reader.IsDataAvailable;
                    // The reply is handed on through the synchronization context, so the command's
                    // callbacks never run on the reader thread or under _mutex. The command and
                    // the more-data flag are captured now, because the queue may change before the
                    // post runs.
                    _synchronizingObject.Post(delegate
                    {
                        command.AcceptReply(str, isMoreDateAvailable);
                    }, null);
                }
            }
        }

        private void SendUnsentCommands()
        {
            lock (_mutex)
            {
                // Send next unsent command
                while (_unsentCommands.Count > 0 && HasRoomForMore())
                {
                    SendNow(_unsentCommands.Dequeue());
                }
            }
        }

        private bool HasRoomForMore()
        {
            // The lock is re-entrant, so this is safe to call from Send and SendUnsentCommands
            // while they already hold _mutex.
            lock (_mutex)
            {
                // On a slow cpu a higher limit here was taking the reader too long to flush because the board overran it's inbound TCPIP memory
                // causing some chaos with mulitple sockets.
                return _sentCommands.Count < RequestCountLimit;
            }
        }

        private void SendNow(Commands.Command command)
        {
            if (command.IsAborted)
            {
                return;
            }

            _sentCommands.Enqueue(command);

            command.Finished += CommandFinished;
            command.Failed += CommandFailure;
            command.Send(_output);
        }

        private void CommandFinished(Command cmd)
        {
            // Removes the head of the queue, not necessarily cmd. This is correct only because
            // replies finish in send order.
            if (_sentCommands.Count > 0)
            {
                var command = _sentCommands.Dequeue();
                command.Finished -= CommandFinished;
                command.Failed -= CommandFailure;
            }

            SendUnsentCommands();
        }

        private void CommandFailure(Commands.Command command, string message)
        {
            Trace.WriteLine(message, "VxService");
            command.Failed -= CommandFailure;
            SignalCommunicationFailed();
            Dispose();
        }

        private void TimeoutTimerElapsed()
        {
            lock (_mutex)
            {
                if (_isDisposed || _allowSlowReplies)
                {
                    if (!_isDisposed)
                    {
                        _timeoutTimer.Start();
                    }
                    return;
                }

                // One timed-out command fails and disposes the whole connection. Pending commands
                // get no individual failure.
                foreach (var command in _sentCommands)
                {
                    if (command.IsTimedout)
                    {
                        SignalCommunicationFailed();
                        Dispose();
                        return;
                    }
                }

                // The timer is restarted only while the connection is healthy. Returning early
                // on disposal or a timeout leaves it stopped.
                _timeoutTimer.Start();
            }
        }

        /// <summary>
        /// An error inside the timer is treated as a broken link.
        /// </summary>
        private void TimeoutTimerException(Exception e)
        {
            Trace.WriteLine(e, "VxService");
            SignalCommunicationFailed();
            Dispose();
        }

        private void SignalCommunicationFailed()
        {
            if (CommunicationFailed != null)
            {
                CommunicationFailed();
            }
        }
    }
}
