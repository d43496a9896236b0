/*
 * Base for operations that drive commands over a transport channel. It becomes the reader's
 * listener, sends each command with a response timeout, and passes replies to the subclass through
 * CommandFinished, or through ContinueAfterTimeOut after a resynchronisation. On a timeout it
 * clears the channel and then either continues directly or sends a synch command first. Busy
 * errors wait the minimum busy delay and resend the same command. Completion calls the client
 * callback and the executor callback once each, and disposal detaches the operation so that late
 * packets are ignored.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Command;
using Timer = Obtanix.Utility.Timer;

namespace Obtanix.Xcp.Operation
{
    /// <summary>
    /// An operation implementing the steps needed to perform a
    /// single command on the device; retrying when subject to
    /// communication failures.
    /// </summary>
    internal abstract class XcpOperation : IDisposable, IReaderListener
    {
        /// <summary>
        /// Maximum number of time a command should be retried
        /// after failure before the error is reported to the
        /// client.
        /// </summary>
        private const int RetryLimit = 2;

        private ITransportChannel _transportChannel;
        private Reader _reader;
        /// <summary>
        /// Started by Send when a reply is expected, and restarted while a multi-packet reply or a
        /// pending event is outstanding; when it elapses the retry logic runs.
        /// </summary>
        private readonly Timer _responseTimer;
        private readonly Timer _busyErrorTimer;
        /// <summary>
        /// Client callback. Abort and Dispose clear it, and it is cleared before it is invoked, so
        /// it runs at most once.
        /// </summary>
        private Action<XcpOperation> _finished;
        /// <summary>
        /// Executor callback set by Execute. Abort leaves it in place.
        /// </summary>
        private Action<XcpOperation> _executionFinished;
        private SynchronizationContext _synchObject;

        public event Action CommunicationFailed;

        protected XcpOperation(Action<XcpOperation> finished)
        {
            _finished = finished;
            _responseTimer = new Timer(ResponseTimerElapsed,
                ex =>
                {
                    StopTimersSignalCommFailed("Failure while processing response time out: " + ex);
                }, null);
            _busyErrorTimer = new Timer(BusyErrorTimerElapsed,
                ex =>
                {
                    StopTimersSignalCommFailed("Failure when resuming after busy error delay: " + ex);
                }, null);
        }

        /// <summary>
        /// Counts down on each timeout, and once it reaches zero the next timeout fails the
        /// operation. With RetryLimit 2 a command is retried twice, and a third timeout without a
        /// reset ends the operation.
        /// </summary>
        private int _remainingRetriesCount = RetryLimit;

        public void Dispose()
        {
            _finished = null;
            CommunicationFailed = null;
            _responseTimer.Dispose();
            _busyErrorTimer.Dispose();
            StopListening();
        }

        /// <summary>
        /// Disposal is read from the response timer, so no separate flag has to be kept in step.
        /// </summary>
        private bool IsDisposed => _responseTimer.IsDisposed;

        public bool DidSucceed { get; private set; }

        public int TimeOutCount { get; private set; }

        #region IReaderListener Members

        public void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData)
        {
            if (IsDisposed)
                return;

            // A reply shows the command arrived, so both timers stop and the retry budget is
            // restored before the reply is read.
            StopTimers();
            _remainingRetriesCount = RetryLimit;
            ReadReply(transportChannel, responseData);
        }

        public void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation)
        {
            if (IsDisposed)
                return;

            bool canHandleError = _executingCommand.CanHandleError(errorCode, errorInformation);

            // Out of order responses are always expected.
            if (errorCode == ErrorCode.ErrCmdSynch && !canHandleError)
                return;

            StopTimers();

            if (canHandleError)
            {
                // Remaining retry counter does not presist through command boundries.
                if (!_resynching)
                    _remainingRetriesCount = RetryLimit;
                // A handled error that answers the synch command resumes the interrupted step
                // instead of counting as the subclass command's reply.
                if (_resynching)
                {
                    _resynching = false;
                    ContinueAfterTimeOut();
                }
                else
                {
                    CommandFinished(_executingCommand);
                }
            }
            else if (errorCode == ErrorCode.ErrCmdBusy || errorCode == ErrorCode.ErrPgmActive)
            {
                // Timers are already stopped; the busy timer later resends the same command.
                RecoverFromBusyError();
            }
            else if (errorCode != ErrorCode.None)
            {
                Trace.WriteLine(string.Format("Communication error {0} in {1}", errorCode,
                    _executingCommand.GetType().Name), "XCP");
                // An error the command cannot handle ends the operation as unsuccessful without
                // raising CommunicationFailed.
                SignalFinished(false);        
            }
            else
            {
                Trace.WriteLine("Error response recieved from device without a valid error code.");
                SignalCommunicationFailed(true);
            }
        }

        public void AcceptEventPacket(EventCode eventCode, DataStream eventData)
        {
            if (IsDisposed)
                return;

            if (eventCode == EventCode.CmdPending)
            {
                // Stopping and then starting restarts the countdown, so a pending event gives the
                // command a full new response time.
                _responseTimer.Stop();
                _responseTimer.Start();
            }
            else if (eventCode == EventCode.SessionTerminated)
            {
                SignalCommunicationFailed(true);
            }
        }

        public void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData)
        {
        }

        public void DiagnosticEventOccurred(string message)
        {
            Trace.WriteLine(message, "XCP");
        }

        #endregion

        public virtual void Abort()
        {
            // Only the client callback and the busy timer are affected here; a running response
            // timer stays armed, and the executor callback can still fire.
            _finished = null;

            if (_busyErrorTimer.Enabled)
            {
                _busyErrorTimer.Stop();
            }
        }

        public void Execute(ITransportChannel transportChannel, Reader reader,
            XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, int requestByteCountLimit,
            Action<XcpOperation> finishedAndNotified)
        {
            // CanExecute is checked first, so a second Execute throws; a disposed operation that
            // has not run yet returns without sending.
            if (!CanExecute)
                throw new InvalidOperationException();
            if (IsDisposed)
                return;

            _transportChannel = transportChannel;
            _reader = reader;
            // From here on, every packet the reader gets is routed to this operation until
            // StopListening clears the listener.
            _reader.Listener = this;
            _executionFinished = finishedAndNotified;
            ApplicationProtocolConfiguration = xcpApplicationProtocolConfiguration;
            RequestByteCountLimit = requestByteCountLimit;
            SynchronizingObject = _transportChannel.SynchronizationContext;
            BeginExecute();
        }

        protected abstract bool CanExecute { get; }

        protected abstract void BeginExecute();

        private bool ExecuteFinished => _executionFinished == null;

        protected XcpApplicationProtocolConfiguration ApplicationProtocolConfiguration { get; private set; }

        protected int RequestByteCountLimit { get; private set; }

        protected SynchronizationContext SynchronizingObject
        {
            get => _synchObject;
            private set
            {
                _synchObject = value;
                _responseTimer.SynchronizingObject = _synchObject;
                _busyErrorTimer.SynchronizingObject = _synchObject;
            }
        }

        protected void SendNoRetry(Command.Command command)
        {
            // With no retries left, the first timeout fails the operation.
            _remainingRetriesCount = 0;
            Send(command, requiresTimeout: true);
        }

        protected void Send(Command.Command command)
        {
            Send(command, requiresTimeout: true);
        }

        protected void Send(Command.Command command, bool requiresTimeout)
        {
            _executingCommand = command;
            try
            {
                var request = new MemoryDataStream(_reader.IsLittleEndian, false);
                _executingCommand.WriteRequestTo(request);
                // Packets that get no reply, such as download-next packets in the middle of a
                // block, are sent without a timeout.
                if (requiresTimeout)
                {
                    _responseTimer.Interval = _executingCommand.MaxResponseTime.TotalMilliseconds;
                    _responseTimer.Start();
                }
                _transportChannel.Send(request.EncodedData);
            }
            catch (Exception e)
            {
                // Any failure to encode or transmit is reported as a communication failure, posted
                // to the synchronization context.
                StopTimersSignalCommFailed(e.ToString());
            }
        }

        /// <summary>
        /// Set while a synch command stands in for the real command after a timeout; the next
        /// finished reply or handled error clears it and calls ContinueAfterTimeOut.
        /// </summary>
        private bool _resynching;
        private Command.Command _executingCommand;

        private void ReadReply(ITransportChannel transportChannel, DataStream responseData)
        {
            try
            {
                _executingCommand.ReadReplyArguments(transportChannel, responseData);
                if (_executingCommand.FinishedReading)
                {
                    if (_resynching)
                    {
                        _resynching = false;
                        ContinueAfterTimeOut();
                    }
                    else
                    {
                        CommandFinished(_executingCommand);
                    }
                }
                else
                {
                    // A reply that spans several packets restarts the timeout while it waits for
                    // the next packet.
                    _responseTimer.Start();
                }
            }
            catch (Exception e)
            {
                ReadReplyFailed(e);
            }
        }

        protected virtual void ReadReplyFailed(Exception e)
        {
            Trace.WriteLine(
                string.Format("Error reading response to command {0}: {1}",
                    _executingCommand.GetType().Name, e.Message),
                "Xcp");
            SignalFinished(false);
        }

        protected abstract void CommandFinished(Command.Command command);

        protected virtual void SignalFinished(bool succeeded)
        {
            // Listening stops first, so packets that arrive during the callbacks are not routed
            // here.
            StopListening();
            DidSucceed = succeeded;
            if (_finished != null)
            {
                // Each callback is cleared before it runs, so a callback that re-enters
                // SignalFinished cannot fire it twice.
                var finished = _finished;
                _finished = null;
                finished(this);
            }

            if (_executionFinished != null)
            {
                var finished = _executionFinished;
                _executionFinished = null;
                finished(this);
            }
        }

        protected void SignalCommunicationFailed(bool synchronize = true)
        {
            if (synchronize)
            {
                SynchronizingObject.Post(
                    state =>
                    {
                        CommunicationFailed?.Invoke();
                    }
                    , null);
            }
            else
            {
                // The direct call is used where Dispose follows at once: Dispose clears
                // CommunicationFailed, and a posted call could run after that and find no handler.
                CommunicationFailed?.Invoke();
            }
        }

        private void StopTimers()
        {
            if (IsDisposed)
                return;

            _responseTimer.Stop();
            _busyErrorTimer.Stop();
        }

        private void RecoverFromBusyError()
        {
            _busyErrorTimer.Interval = ApplicationProtocolConfiguration.MinBusyDelay.TotalMilliseconds;
            _busyErrorTimer.Start();
        }

        /// <summary>
        /// Response is to be recieved on this request, 
        /// and none was recieved.  Retry the current request.
        /// </summary>
        private void ResponseTimerElapsed()
        {
            TimeOutCount++;

            // Out of retries: the failure is reported directly and the operation is disposed,
            // which detaches the reader and drops the callbacks without calling SignalFinished.
            if (_remainingRetriesCount <= 0)
            {
                SignalCommunicationFailed(false);
                Dispose();
            }
            else
            {
                _remainingRetriesCount--;
                try
                {
                    // Resynchronization is necessary because it
                    // isn't known if the command arrived but the
                    // reply was lost, or if the command never
                    // arived.
                    _transportChannel.Clear();
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("Failure while attempting to clear the transport channel: " + exception);
                    SignalCommunicationFailed(false);
                    Dispose();
                    return;
                }

                // A synchronising command is retried directly. Any other command is preceded by a
                // synch, and ContinueAfterTimeOut runs once that synch is answered.
                if (_executingCommand.IsSynchronizing)
                {
                    ContinueAfterTimeOut();
                }
                else
                {
                    _resynching = true;
                    Send(new Synch(ApplicationProtocolConfiguration));
                }
            }
        }

        protected abstract void ContinueAfterTimeOut();

        private void BusyErrorTimerElapsed()
        {
            // Resends the command that drew the busy error, with a fresh response timeout.
            Send(_executingCommand);
        }

        private void StopTimersSignalCommFailed(string diagnosticsMessage)
        {
            Trace.WriteLine(diagnosticsMessage, "Xcp");
            StopTimers();
            SignalCommunicationFailed();
        }

        private void StopListening()
        {
            // The reader is null if Execute never ran or listening has already stopped, so this
            // can be called more than once.
            if (_reader != null)
            {
                _reader.Listener = null;
                _reader = null;
            }
        }
    }
}
