/*
 * Carries request/reply message exchanges to a device over a byte stream, allowing only one
 * exchange in flight at a time. Send writes an exchange at once when that slot is free and
 * otherwise queues it under a time-based key. The Reader calls back into AcceptMessage, which
 * pairs the reply with the oldest sent exchange, posts its delivery to the synchronization context
 * and then sends queued exchanges. A one-shot timer, restarted after each check, raises
 * CommunicationFailed when a sent exchange times out, and write failures raise it too. All state
 * is guarded by _mutex, which nested helpers re-enter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.Servlink.Tcp
{
    public class Connection : IConnection, IDisposable, Reader.IListener
    {
        /// <summary>
        /// Per-exchange timeout handed to each SentMessageExchange, whose IsTimedout the timer
        /// polls.
        /// </summary>
        private const int TimeoutMillisec = 1500;
        /// <summary>
        /// With one exchange on the wire, AcceptMessage can pair each reply with the oldest sent
        /// exchange.
        /// </summary>
        private const int RequestCountLimit = 1;

        /// <summary>
        /// Monitor locks are re-entrant, so helpers such as HasRoomForMore and SendUnsentExchanges
        /// lock again while callers already hold it.
        /// </summary>
        private readonly Object _mutex = new Object();
        private readonly Reader _reader;
        private readonly Stream _output;
        private readonly Stream _input;
        private readonly int _slaveReceiveBufferSize;
        private readonly int _slaveSendBufferSize;
        /// <summary>
        /// AutoReset is turned off in the constructor, so each successful check restarts it
        /// explicitly; it is left stopped after a timeout is signalled.
        /// </summary>
        private readonly System.Timers.Timer _timeoutTimer = new System.Timers.Timer(750.0);
        /// <summary>
        /// Exchanges waiting for the in-flight slot, keyed by the tick value computed in Send.
        /// </summary>
        readonly PriorityQueue<IMessageExchange> _unsentExchanges = new PriorityQueue<IMessageExchange>();
        private readonly Queue<SentMessageExchange> _sentExchanges = new Queue<SentMessageExchange>();

        /// <summary>
        /// Reply delivery and CommunicationFailed are both posted here; Dispose sets it to null.
        /// </summary>
        private SynchronizationContext _synchronizingObject;

        private bool _isDisposed;
        private bool _allowSlowReplies;
        private int _transportErrorCounter;

        public Connection(Socket socket, int slaveReceiveBufferSize, int slaveSendBufferSize, string ipAddress, SynchronizationContext synchronizingObject)
            : this(new NetworkStream(socket, true), slaveReceiveBufferSize, slaveSendBufferSize, ipAddress, synchronizingObject)
        {
        }

        /// <summary>Over a stream of the device's bytes (a serial port's, see Serial.ConnectionBuilder); it owns the stream.</summary>
        public Connection(Stream networkStream, int slaveReceiveBufferSize, int slaveSendBufferSize, string ipAddress, SynchronizationContext synchronizingObject)
        {
            IpAddress = ipAddress;

            _input = networkStream;
            // Writes are buffered up to the device's receive buffer size, while reads come
            // straight from the stream through Reader.
            _output = new BufferedStream(networkStream, slaveReceiveBufferSize);

            // The Reader reports incoming data through this object's IListener methods
            // AcceptConnect, AcceptMessage and AcceptTransportError.
            _reader = new Reader(_input, this);

            _synchronizingObject = synchronizingObject;

            _slaveReceiveBufferSize = slaveReceiveBufferSize;
            _slaveSendBufferSize = slaveSendBufferSize;

            _timeoutTimer.Elapsed += TimeoutTimerElapsed;
            _timeoutTimer.AutoReset = false;
            // Polling begins at once, even before any exchange is sent.
            _timeoutTimer.Start();
        }

        public void Dispose()
        {
            lock (_mutex)
            {
                // Repeated calls do nothing.
                if (_isDisposed)
                {
                    return;
                }

                _timeoutTimer.Elapsed -= TimeoutTimerElapsed;
                _timeoutTimer.Dispose();
                _sentExchanges.Clear();
                _unsentExchanges.Clear();

                _reader.Dispose();
                _isDisposed = true;
                // Subscribers are dropped so no event reaches them after disposal.
                CommunicationFailed = null;
                ReconnectionStarted = null;
                _synchronizingObject = null;

                try
                {
                    _output.Close();
                }
                catch (IOException)
                {
                    // _output can't be closed before all its buffered data has been written in its internal buffer.
                    // disposed a second time but _input.Close() below will clean up the _output too.
                }

                _input.Close();
            }
        }

        public static Connection CreateConnection(Socket socket, DataStream connectReply, string ipAddress, SynchronizationContext synchronizingObject)
        {
            return CreateConnection(new NetworkStream(socket, true), connectReply, ipAddress, synchronizingObject);
        }

        public static Connection CreateConnection(Stream stream, DataStream connectReply, string ipAddress, SynchronizationContext synchronizingObject)
        {
            // The reply holds two 16-bit sizes: the device's receive buffer first, then its send
            // buffer.
            if (connectReply.Length != 4)
            {
                System.Diagnostics.Trace.WriteLine("Connect Reply has wrong length", "Servlink");
                throw new FormatException("Connect Reply has wrong length");
            }

            // Each size is reduced by 3 and clamped at 0; for example 256 becomes 253 and 2
            // becomes 0.
            var slaveReceiveBufferSize = Math.Max(0, connectReply.ReadUInt16() - 3);
            var slaveSendBufferSize = Math.Max(0, connectReply.ReadUInt16() - 3);
            return new Connection(stream, slaveReceiveBufferSize, slaveSendBufferSize, ipAddress, synchronizingObject);
        }

        public string IpAddress { get; }

        public void Send(IMessageExchange exchange)
        {
            Send(exchange, 250);
        }

        public void Send(IMessageExchange exchange, int priority)
        {
            lock (_mutex)
            {
                if (_isDisposed)
                {
                    System.Diagnostics.Trace.WriteLine(GetType() + ".Send() called after dispose().");
                    return;
                }

                try
                {
                    if (HasRoomForMore())
                    {
                        SendNow(exchange);
                    }
                    else
                    {
                        // The key is now plus priority milliseconds, in ticks, so priority 250
                        // queued now gets the same key as priority 0 queued 250 ms later.
                        _unsentExchanges.Enqueue(exchange, DateTime.Now.AddMilliseconds(priority).Ticks);
                    }
                }
                catch (IOException ex)
                {
                    System.Diagnostics.Trace.WriteLine(GetType() + ".send( ) failure: " + ex.Message);
                    // A write failure is reported through CommunicationFailed instead of being
                    // thrown to the caller.
                    SignalCommunicationFailed();
                }
            }
        }

        public void AbortMessageExchange(IMessageExchange exchange)
        {
            lock (_mutex)
            {
                if (exchange.IsFinished)
                {
                    return;
                }

                try
                {
                    exchange.Abort();
                    // Removal covers a queued exchange; one already sent stays in _sentExchanges
                    // until its reply or timeout, and SendNow skips aborted exchanges when they
                    // are dequeued.
                    _unsentExchanges.Remove(exchange);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(GetType() + ".AbortMessageExchange( ) failure: " + ex.Message);
                }
            }
        }

        public event Action CommunicationFailed;
        public event Action ReconnectionStarted;

        /// <summary>
        /// Size of the largest request the device accepts, as derived in CreateConnection.
        /// </summary>
        public int RequestByteCountLimit => _slaveReceiveBufferSize;

        public int ReplyByteCountLimit => _slaveSendBufferSize;

        public bool AllowSlowReplies
        {
            get
            {
                return _allowSlowReplies;
            }
            set
            {
                _allowSlowReplies = value;
            }
        }

        public string CommunicationStatistics
        {
            get
            {
                return "Errors for this connection:\n" +
                " Transport errors " + _transportErrorCounter;
            }
        }

        public int TotalErrorCount => _transportErrorCounter;

        public bool IsOwner => true;

        /// <summary>
        /// True while an exchange is on the wire awaiting its reply.
        /// </summary>
        public bool HasPendingExchanges => _sentExchanges.Count > 0;

        public void AcceptConnect(DataStream serviceData)
        {
            //This should not happen, counted as a transport error
            lock (_mutex)
            {
                _transportErrorCounter++;
            }
        }

        public void AcceptMessage(DataStream serviceData)
        {
            lock (_mutex)
            {
                // A reply with nothing outstanding is dropped, but queued exchanges are still
                // sent.
                if (_sentExchanges.Count > 0)
                {
                    //Serial slaves sends the data after the directive ID, so don't skip the first bytes
                    var sentMessage = _sentExchanges.Dequeue();
                    // The reply is stored under the lock, while the exchange's own handling runs
                    // later through the synchronization context rather than inside this callback.
                    sentMessage.StoreReply(serviceData);
                    // Delegate handling the message to the received message thread.
                    _synchronizingObject.Post(state => DeliverReply(sentMessage), null);
                }
                // Dequeuing above freed the in-flight slot, so the next queued exchange can go out
                // now.
                SendUnsentExchanges();
            }
        }

        public void AcceptTransportError()
        {
            lock (_mutex)
            {
                _transportErrorCounter++;
            }
        }

        private void SendUnsentExchanges()
        {
            lock (_mutex)
            {
                while ((_unsentExchanges.Count > 0) && HasRoomForMore())
                {
                    SendNow(_unsentExchanges.Dequeue());
                }
            }
        }

        private void DeliverReply(SentMessageExchange sentMessage)
        {
            lock (_mutex)
            {
                // A posted delivery may run after Dispose; in that case the reply is discarded.
                if (_isDisposed)
                {
                    return;
                }
                sentMessage.DeliverReply();
            }
        }

        private bool HasRoomForMore()
        {
            lock (_mutex)
            {
                return _sentExchanges.Count < RequestCountLimit;
            }
        }

        private void TimeoutTimerElapsed(object source, System.Timers.ElapsedEventArgs args)
        {
            lock (_mutex)
            {
                // While slow replies are allowed the timeout checks are skipped, but the timer
                // keeps running.
                if (_isDisposed)
                {
                    return;
                }

                // The timer is restarted without checking, so no timeout is raised while this is
                // set.
                if (_allowSlowReplies)
                {
                    _timeoutTimer.Start();
                    return;
                }

                try
                {
                    foreach (var e in _sentExchanges)
                    {
                        if (e.IsTimedout)
                        {
                            SignalCommunicationFailed();
                            // Returning here leaves the timer stopped, so this path signals at
                            // most one failure per connection.
                            return;
                        }
                    }

                    _timeoutTimer.Start();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex, "Servlink");
                    SignalCommunicationFailed();
                }
            }
        }

        private void SignalCommunicationFailed()
        {
            // Delegate the handling of the Communication failed event to the received message thread
            _synchronizingObject.Post(state => CommunicationFailed?.Invoke(), null);
        }

        private void SendNow(IMessageExchange exchange)
        {
            // Callers must check HasRoomForMore before calling.
            System.Diagnostics.Debug.Assert(HasRoomForMore());

            // An aborted exchange is dropped without taking the slot.
            if (exchange.Aborted)
            {
                return;
            }

            var sentExchange = new SentMessageExchange(exchange, TimeoutMillisec);
            // Queued before writing, so the slot stays taken and the timer still watches the
            // exchange even if the write throws.
            _sentExchanges.Enqueue(sentExchange);
            sentExchange.Send(_output);
        }
    }
}
