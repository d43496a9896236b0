/*
 * Owns the SDO traffic to one remote node on a CAN channel. Send, Abort and the frames accepted
 * from the channel are posted to the shared SynchronizationContext, so the Sdo is driven from that
 * context. A one-shot timer calls Sdo.Retry every half timeout and re-arms itself. When the retry
 * limit is exceeded or Retry throws, the CommunicationFailed handlers are posted and the
 * connection disposes itself. Clearing the synchronization context marks the connection disposed,
 * so every posted action checks IsDisposed again before it touches the Sdo.
 */
using System;
using System.Timers;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Utility;
using System.Threading;
using Timer = System.Timers.Timer;

namespace Obtanix.CanOpen
{
    internal sealed class Connection
    {
        public const int DefaultPriority = 250;
        private readonly Timer _retryTimer;
        private int _resendCounter;
        private readonly ICanChannel _channel;
        private readonly Sdo _defaultSdo;
        private SynchronizationContext _synchronizingObject = SynchronizationContextProvider.Singleton.Context;
        public event Action CommunicationFailed;

        public Connection(uint remoteNodeId, ICanChannel channel, TimeSpan timeout)
        {
            _channel = channel;
            _channel.MessageReceived += MessageReceived;

            _defaultSdo = new Sdo(remoteNodeId, _channel, timeout);

            // Example: a timeout of 2 s gives a retry check every 1000 ms.
            _retryTimer = CreateRetryTimer((int) timeout.TotalMilliseconds/2);
        }

        public void Dispose()
        {
            // A second call returns at once because IsDisposed already holds.
            if (IsDisposed)return;
            _retryTimer.Elapsed -= RetryTimerElapsed;
            _retryTimer.Dispose();

            _channel.MessageReceived -= MessageReceived;

            CommunicationFailed = null;
            _synchronizingObject = null;
            _defaultSdo.Dispose();

            // Logs how many resends happened over the connection's life, if there were any.
            if (_resendCounter > 0)
            {
                Trace.WriteLine(DateTime.Now.TimeOfDay + " Communication Errors");
                Trace.WriteLine("    Retries " + _resendCounter);
            }
        }

        public void Send(IMessageExchange exchange)
        {
            Send(exchange, DefaultPriority);
        }

        public void Send(IMessageExchange exchange, int priority)
        {
            if (IsDisposed)
            {
                Trace.WriteLine(GetType() + ".Send() called after dispose().");
                return;
            }

            // The check runs again inside the post because Dispose may run between queuing and
            // execution.
            _synchronizingObject.Post(state =>
                {
                    if (!IsDisposed) _defaultSdo.Send(exchange, priority);
                }, null);
        }

        public void Abort(IMessageExchange exchange)
        {
            // An exchange that is null or already finished needs no abort, even after disposal.
            if(exchange == null || exchange.IsFinished)
                return;

            if (IsDisposed)
            {
                Trace.WriteLine(GetType() + ".Abort() called after dispose().");
                return;
            }

            _synchronizingObject.Post(state =>
                {
                    if (!IsDisposed) _defaultSdo.Abort(exchange);
                }, null);
        }

        public int Resends
        {
            get { return _resendCounter; }
        }

        public bool IsDisposed
        {
            get { return _synchronizingObject == null; }
        }

        private void SignalCommunicationFailed()
        {
            // The handler is taken now: Dispose, which follows, clears the event before the post runs.
            var communicationFailed = CommunicationFailed;
            if (communicationFailed == null) return;

            _synchronizingObject.Post(state =>
                {
                    communicationFailed();
                }, null);

        }


        private void MessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo)
        {
            // Frames are filtered on the receiving thread, so unrelated frames are never posted.
            // The frame data is wrapped in a stream before it is posted.
            if (IsDisposed || !_defaultSdo.WillReceiveMessage(canFrameInfo.Identifier))
            {
                return;
            }

            DataStream dataStream = new MemoryDataStream(canFrameInfo.Data, true);

            _synchronizingObject.Post(state =>
                {
                    if (!IsDisposed) _defaultSdo.ReceiveMessage(canFrameInfo.Identifier, dataStream);
                }, null);
        }

        /// <summary>
        /// This runs on a timer thread, not through the synchronization context. AutoReset is
        /// false, so the next tick comes only after the Start below and ticks never overlap. On
        /// failure the timer is not restarted.
        /// </summary>
        private void RetryTimerElapsed(object source, ElapsedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                Sdo.RetryStatus status = _defaultSdo.Retry();
                if (status == Sdo.RetryStatus.Resent)
                {
                    _resendCounter += 1;
                }
                if (status == Sdo.RetryStatus.RetryLimitExceeded)
                {
                    SignalCommunicationFailed();
                    Dispose();
                    return;
                }

                _retryTimer.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                SignalCommunicationFailed();
                Dispose();
            }
        }

        /// <summary>
        /// The timer starts at once, so retry checks begin as soon as the connection is built.
        /// </summary>
        private Timer CreateRetryTimer(int milliseconds)
        {
            Timer timer = new Timer(milliseconds);
            timer.Elapsed += RetryTimerElapsed;
            timer.AutoReset = false;
            timer.Start();
            return timer;
        }

        public bool HasPendingExchanges
        {
            get { return _defaultSdo.HasPendingExchanges; }
        }
    }
}
