using System;
using System.Diagnostics;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    /// <summary>
    /// The client end of a node's default SDO channel (CiA 301): requests go out on 0x600 + node
    /// and replies come in on 0x580 + node. Transfers run one at a time, the lowest priority
    /// number first and in order within a priority. A transfer that gets no reply within the
    /// time-out is started again; after MaxRetries restarts Retry reports the limit exceeded.
    /// Send, Abort and ReceiveMessage run on the connection's context, Retry on its timer thread.
    /// </summary>
    internal sealed class Sdo : IDisposable
    {
        public enum RetryStatus
        {
            Idle,
            Waiting,
            Resent,
            RetryLimitExceeded
        }

        public const int MaxRetries = 2;
        /// <summary>Abort code the client sends when it gives up a transfer (general error).</summary>
        const uint ClientAbortCode = 0x08000000;

        readonly object _lock = new object();
        readonly ICanChannel _channel;
        readonly CanIdentifier _requestIdentifier;
        readonly CanIdentifier _responseIdentifier;
        readonly TimeSpan _timeout;
        readonly PriorityQueue<SdoExchange> _queue = new PriorityQueue<SdoExchange>();
        readonly Stopwatch _sinceRequest = new Stopwatch();
        SdoExchange _active;
        int _retries;
        bool _isDisposed;

        public Sdo(uint remoteNodeId, ICanChannel channel, TimeSpan timeout)
        {
            _channel = channel;
            _requestIdentifier = new CanIdentifier(false, 0x600 + remoteNodeId);
            _responseIdentifier = new CanIdentifier(false, 0x580 + remoteNodeId);
            _timeout = timeout;
        }

        public void Send(IMessageExchange exchange, int priority)
        {
            lock (_lock)
            {
                if (_isDisposed || exchange.IsFinished)
                    return;
                _queue.Enqueue((SdoExchange)exchange, priority);
                if (_active == null)
                    StartNext();
            }
        }

        /// <summary>Drops a queued transfer, or aborts the running one at the node.</summary>
        public void Abort(IMessageExchange exchange)
        {
            lock (_lock)
            {
                var sdoExchange = (SdoExchange)exchange;
                sdoExchange.Abort();
                if (sdoExchange != _active)
                {
                    _queue.Remove(sdoExchange);
                    return;
                }
                _active = null;
                if (!_isDisposed)
                {
                    _channel.Send(_requestIdentifier, sdoExchange.AbortFrame(ClientAbortCode));
                    StartNext();
                }
            }
        }

        public RetryStatus Retry()
        {
            lock (_lock)
            {
                if (_active == null || _isDisposed)
                    return RetryStatus.Idle;
                if (_sinceRequest.Elapsed < _timeout)
                    return RetryStatus.Waiting;
                if (_retries >= MaxRetries)
                {
                    Trace.WriteLine("No reply from the node to " + _active);
                    return RetryStatus.RetryLimitExceeded;
                }
                _retries++;
                _active.Restart();
                SendRequest();
                return RetryStatus.Resent;
            }
        }

        public bool WillReceiveMessage(CanIdentifier identifier)
        {
            return _responseIdentifier.Equals(identifier);
        }

        public void ReceiveMessage(CanIdentifier identifier, DataStream dataStream)
        {
            SdoExchange finished = null;
            lock (_lock)
            {
                if (_active == null || _isDisposed)
                    return;
                _active.ReadReplyFrom(dataStream);
                if (_active.IsFinished)
                {
                    finished = _active;
                    _active = null;
                    StartNext();
                }
                else if (_active.RequestPending)
                {
                    SendRequest();
                }
            }
            // Outside the lock: the callback may queue the next transfer.
            finished?.SignalFinished();
        }

        public bool HasPendingExchanges
        {
            get
            {
                lock (_lock)
                {
                    return _active != null || _queue.Count > 0;
                }
            }
        }

        /// <summary>Aborts the running and queued transfers; their callbacks are not raised.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _isDisposed = true;
                _active?.Abort();
                _active = null;
                foreach (var exchange in _queue)
                    exchange.Abort();
                _queue.Clear();
            }
        }

        void StartNext()
        {
            while (_queue.Count > 0)
            {
                var next = _queue.Dequeue();
                if (next.IsFinished)
                    continue;
                _active = next;
                _retries = 0;
                SendRequest();
                return;
            }
        }

        void SendRequest()
        {
            var request = new MemoryDataStream(true);
            _active.WriteRequestTo(request);
            _sinceRequest.Restart();
            _channel.Send(_requestIdentifier, request.EncodedData);
        }
    }
}
