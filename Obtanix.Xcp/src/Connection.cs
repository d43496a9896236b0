/*
 * Serializes XCP operations over one transport channel, using the limits and byte order from the
 * connect operation it is built from. Callers queue operations with Execute. ExecuteNextOperation
 * moves one at a time from the priority queue into _pendingOperation and starts it on the
 * synchronization context, and OperationFinishedAndNotified disposes it and starts the next.
 * Communication failures of the running operation are forwarded through CommunicationFailed, and
 * operation timeouts accumulate in TimeOutCount. After Dispose, nothing further is started.
 */
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Utility;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    class Connection
    {
        private readonly Reader _reader;
        private readonly ITransportChannel _transportChannel;
        private readonly int _maximumCommandTransferObjectSize;
        private readonly int _maximumDataTransferObjectSize;
        /// <summary>
        /// The one operation that has been started and has not yet finished; while it is non-null,
        /// no other operation starts.
        /// </summary>
        private XcpOperation _pendingOperation;
        /// <summary>
        /// Keyed by time-adjusted priority ticks; see Execute.
        /// </summary>
        private readonly PriorityQueue<XcpOperation> _unsentOperations = new PriorityQueue<XcpOperation>();

        private XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration =
            new XcpApplicationProtocolConfiguration();

        /// <summary>
        /// Operations are started on this context, not on the caller's thread.
        /// </summary>
        private System.Threading.SynchronizationContext _synchronizingObject =
            SynchronizationContextProvider.Singleton.Context;

        public event Action CommunicationFailed;

        public Connection(ITransportChannel transportChannel, ConnectOperation connectOperation)
        {
            _transportChannel = transportChannel;
            _maximumCommandTransferObjectSize = connectOperation.MaximumCommandTransferObjectSize;
            _maximumDataTransferObjectSize = connectOperation.MaximumDataTransferObjectSize;
            SupportsApplicationLoading = connectOperation.SupportsProgramming;
            SupportsBlockTransfer = connectOperation.SupportsBlockTransfer;
            MaximumBlockSize = connectOperation.MaximumBlockSize;
            MinimumBlockSeperationTime = connectOperation.MinimumSeperationTime;
            _reader = new Reader(null, _transportChannel, connectOperation.IsLittleEndian);
        }

        public void Dispose()
        {
            // The reader's disposed state is the connection's disposed flag, so a second Dispose
            // does nothing.
            if (_reader.IsDisposed) return;
            DisposeAllOperations();
            _reader.Dispose();
            // Subscribers are dropped so a failure reported after disposal reaches no one.
            CommunicationFailed = null;
            if (TimeOutCount > 0)
            {
                System.Diagnostics.Trace.WriteLine(DateTime.Now.TimeOfDay.ToString() + " Communication Errors");
                System.Diagnostics.Trace.WriteLine("    Time outs: " + TimeOutCount.ToString());
            }
        }

        public bool IsDisposed => _reader.IsDisposed;

        public bool SupportsApplicationLoading { get; private set; }

        public bool SupportsBlockTransfer { get; private set; }

        public int MaximumBlockSize { get; private set; }

        public TimeSpan MinimumBlockSeperationTime { get; private set; }

        public bool IsLittleEndian => _reader.IsLittleEndian;

        public int TimeOutCount { get; private set; }

        public string CommunicationStatistics
        {
            get
            {
                return "Errors for this connection:\n"
                       + " Time outs " + TimeOutCount.ToString();
            }
        }

        public void SetXcpApplicationProtocolConfiguration(XcpApplicationProtocolConfiguration xcpAppConfig)
        {
            _xcpApplicationProtocolConfiguration = xcpAppConfig;
        }

        public void Abort(XcpOperation operation)
        {
            if (operation == null) return;
            try
            {
                operation.Abort();
                // The pending operation is not in the queue, so for it only Abort has an effect.
                _unsentOperations.Remove(operation);
            }
            catch (Exception e)
            {
                Trace.WriteLine(GetType().ToString() + ".Abort( ) failure: " + e.Message);
            }
        }

        private void DisposeAllOperations()
        {
            if (_pendingOperation != null)
            {
                _pendingOperation.Dispose();
            }
            while (_unsentOperations.Count > 0)
            {
                _unsentOperations.Dequeue().Dispose();
            }
        }

        public void Execute(XcpOperation operation)
        {
            Execute(operation, 250);
        }

        /// <param name="priority">Decides ordering of subsequent messages that waiting for transmission. Lower values are sent before higher values.</param>
        public void Execute(XcpOperation operation, int priority)
        {
            if (_reader.IsDisposed)
            {
                // After disposal the operation is neither queued nor disposed.
                System.Diagnostics.Trace.WriteLine(this.GetType().ToString() + ".Send() called after dispose().");
                return;
            }
            // The key is now plus priority milliseconds, in ticks, and lower keys go first, so
            // priority ages with time. A request at priority 250 queued at time T has key T+250 ms
            // and still precedes a request at priority 0 queued 300 ms later, whose key is T+300
            // ms.
            _unsentOperations.Enqueue(operation, DateTime.Now.AddMilliseconds(priority).Ticks);
            ExecuteNextOperation();
        }

        private void ExecuteNextOperation()
        {
            // Starts nothing if disposed, if an operation is already pending, or if the queue is
            // empty; this keeps one operation running at a time.
            if (_reader.IsDisposed || _pendingOperation != null ||
                _unsentOperations.Count == 0)
            {
                return;
            }
            // Dequeued synchronously, so _pendingOperation blocks further starts before the posted
            // delegate runs.
            _pendingOperation = _unsentOperations.Dequeue();
            _synchronizingObject.Post(delegate
            {
                try
                {
                    // The connection may have been disposed between the Post and this delegate
                    // running.
                    if (_pendingOperation == null || _reader.IsDisposed) return;
                    // Subscribed for each operation and removed again when it finishes.
                    _pendingOperation.CommunicationFailed += SignalCommunicationFailed;
                    _pendingOperation.Execute(_transportChannel,
                                              _reader,
                                              _xcpApplicationProtocolConfiguration,
                                              RequestByteCountLimit,
                                              OperationFinishedAndNotified);
                }
                catch (Exception)
                {
                    // A failure to start the operation (an IOException on send, a value it cannot
                    // encode) is reported as a communication failure, not thrown to the context,
                    // so the session replaces this connection instead of leaving it pending.
                    SignalCommunicationFailed();
                }
            }, null);
        }

        private void OperationFinishedAndNotified(XcpOperation operation)
        {
            // Adds this operation's timeouts before disposing it, then frees the slot and starts
            // the next queued operation.
            TimeOutCount += _pendingOperation.TimeOutCount;
            _pendingOperation.CommunicationFailed -= SignalCommunicationFailed;
            _pendingOperation.Dispose();
            _pendingOperation = null;
            ExecuteNextOperation();
        }

        private void SignalCommunicationFailed()
        {
            TimeOutCount += _pendingOperation.TimeOutCount;
            if (CommunicationFailed != null)
            {
                CommunicationFailed();
            }
        }

        public int RequestByteCountLimit
        {
            // XCP CTO size from the connect reply, passed to each operation as its request byte
            // limit.
            get { return _maximumCommandTransferObjectSize; }
        }

        public int ReplyByteCountLimit
        {
            // XCP DTO size from the connect reply.
            get { return _maximumDataTransferObjectSize; }
        }

        public bool HasPendingExchanges
        {
            get { return _pendingOperation != null || _unsentOperations.Count > 0; }
        }
    }
}
