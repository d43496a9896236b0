/*
 * Finds the device on one serial port by trying bit rates. Each attempt opens the port through the
 * shared serial client, sends a Connect packet and waits on a Reader for the reply. The attempt
 * timer ends an unanswered attempt and starts the next. All attempt state sits under one lock, and
 * a null finished callback means no connect is in progress, so late replies and ticks are dropped.
 * The first usable reply turns the same port stream into a TCP-framed connection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Servlink.Tcp;
using Obtanix.Utility;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Connects to the Servlink device on a port of the shared serial host: opens the port at the
    /// network's bit rate and makes the Connect exchange, framed as over TCP (Tcp.Packet). With
    /// auto-detection each bit rate is tried in turn until the device answers. An attempt not
    /// answered within ConnectReplyTimeout is closed; once every rate was tried, the attempts start
    /// again after ConnectRetryInterval. A port the host refuses is reported to portRefused, and
    /// tried again as well. The connection made is Servlink's TCP connection, over the port.
    /// </summary>
    internal sealed class ConnectionBuilder : IConnectionBuilder
    {
        /// <summary>
        /// Both sizes are sent to the device in the Connect packet.
        /// </summary>
        private const int MaximumReplySize = 4096;
        private const int MaximumRequestSize = 4096;
        private const int ConnectReplyTimeout = 500;
        /// <summary>
        /// Added to the wait after the last rate of a round, so a round that fails entirely pauses
        /// before starting over.
        /// </summary>
        private const int ConnectRetryInterval = 4000;

        /// <summary>The rates auto-detection tries, in this order.</summary>
        private static readonly BaudRateMode[] DetectionOrder =
        {
            BaudRateMode.Baud_115200, BaudRateMode.Baud_57600, BaudRateMode.Baud_38400, BaudRateMode.Baud_19200, BaudRateMode.Baud_9600
        };

        private readonly object _lock = new object();
        private readonly SharedSerialClient _client;
        private readonly string _portName;
        private readonly Func<BaudRateMode> _baudRateMode;
        private readonly Action<string> _portRefused;
        private readonly SynchronizationContext _synchronizingObject;
        private readonly Utility.Timer _attemptTimer;
        /// <summary>
        /// Non-null only while a connect is in progress; clearing it in Abort cancels any attempt
        /// in flight.
        /// </summary>
        private Action<IConnection> _connectionEstablished;
        /// <summary>
        /// The one attempt whose reply is awaited; Connected ignores replies from any other.
        /// </summary>
        private Attempt _attempt;
        private int _attemptCount;

        public ConnectionBuilder(SharedSerialClient client, string portName, Func<BaudRateMode> baudRateMode, Action<string> portRefused,
            SynchronizationContext synchronizingObject)
        {
            _client = client;
            _portName = portName;
            _baudRateMode = baudRateMode;
            _portRefused = portRefused;
            _synchronizingObject = synchronizingObject;
            _attemptTimer = new Utility.Timer(NextAttempt, null, synchronizingObject);
        }

        public string ConnectionIdentifier => _portName;

        /// <summary>A port needs no login.</summary>
        public object Credentials => null;

        public void CreateConnection(Action<IConnection> finished, CredentialsRequiredDelegate credentialsRequired,
            FingerPrintConfirmationRequiredDelegate fingerPrintConfirmationRequired, Action<Status.SessionStatus> statusChanged)
        {
            // Clears the previous callback and attempt first, so a second call replaces the first
            // instead of running beside it.
            Abort();
            _connectionEstablished = finished;
            _attemptCount = 0;
            NextAttempt();
        }

        /// <summary>
        /// Reconnecting starts a fresh connect, with no credential or fingerprint callbacks.
        /// </summary>
        public void Reconnect(Action<IConnection> finished, Action<Status.SessionStatus> statusChanged)
        {
            CreateConnection(finished, null, null, statusChanged);
        }

        public void WaitForReconnect(Action<IConnection> finished, Action<Status.SessionStatus> statusChanged)
        {
            CreateConnection(finished, null, null, statusChanged);
        }

        public void Dispose()
        {
            Abort();
            _attemptTimer.Dispose();
        }

        private void Abort()
        {
            lock (_lock)
            {
                _connectionEstablished = null;
                CloseAttempt();
            }
            _attemptTimer.Stop();
        }

        private void NextAttempt()
        {
            int bitRate;
            lock (_lock)
            {
                CloseAttempt();
                if (_connectionEstablished == null)
                {
                    return;
                }
                // The mode is read again on each attempt, so a property change applies from the
                // next try.
                var mode = _baudRateMode();
                var rates = mode == BaudRateMode.AutoDetection ? DetectionOrder : new[] { mode };
                // With auto-detection, attempts 0 to 4 try 115200 down to 9600, and attempt 5
                // wraps back to 115200; a fixed mode always uses its one rate.
                bitRate = (int)rates[_attemptCount % rates.Length];
                _attemptCount++;
                // After the fifth attempt the count is 5, and 5 % 5 == 0, so that attempt also
                // waits the retry interval; with a fixed rate, every attempt does.
                _attemptTimer.Interval = ConnectReplyTimeout + (_attemptCount % rates.Length == 0 ? ConnectRetryInterval : 0);
            }
            // Started before the port is opened, so a refused port is tried again when the timer
            // fires.
            _attemptTimer.Start();

            Stream port;
            try
            {
                port = _client.OpenPort(_portName, bitRate);
            }
            catch (IOException e)
            {
                Trace.WriteLine("Unable to open " + _portName + ": " + e.Message, "Servlink");
                _portRefused?.Invoke(_portName);
                return;
            }
            lock (_lock)
            {
                // Abort may have run while the port was opening outside the lock; the unused port
                // is then closed.
                if (_connectionEstablished == null)
                {
                    port.Close();
                    return;
                }
                _attempt = new Attempt(this, port);
            }
            try
            {
                var connect = new MemoryStream();
                Packet.CreateConnect(MaximumRequestSize, MaximumReplySize).WriteTo(connect);
                port.Write(connect.ToArray(), 0, (int)connect.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The attempt stays open; the timer later closes it and moves on.
                Trace.WriteLine("Unable to write to " + _portName + ": " + e.Message, "Servlink");
            }
        }

        private void CloseAttempt()
        {
            if (_attempt != null)
            {
                _attempt.Close();
                _attempt = null;
            }
        }

        /// <summary>Called on the attempt's reader thread when the device answered the Connect packet.</summary>
        private void Connected(Attempt attempt, DataStream connectReply)
        {
            lock (_lock)
            {
                // Drops a reply from a replaced or closed attempt, or one that arrives after
                // Abort.
                if (attempt != _attempt || _connectionEstablished == null)
                {
                    return;
                }
                _attempt = null;
                _attemptTimer.Stop();
                // Only the reader is disposed, because the port stays open for the connection.
                attempt.Reader.Dispose();
                IConnection connection;
                try
                {
                    connection = Tcp.Connection.CreateConnection(attempt.Port, connectReply, _portName, _synchronizingObject);
                }
                catch (FormatException)
                {
                    // A reply the TCP layer rejects closes the port and restarts the timer with
                    // the interval NextAttempt set, so the next rate follows.
                    attempt.Port.Close();
                    _attemptTimer.Start();
                    return;
                }
                _connectionEstablished(connection);
            }
        }

        /// <summary>One port opened at one bit rate, waiting for the device's Connect reply.</summary>
        private sealed class Attempt : Reader.IListener
        {
            private readonly ConnectionBuilder _builder;

            public Attempt(ConnectionBuilder builder, Stream port)
            {
                _builder = builder;
                Port = port;
                Reader = new Reader(port, this);
            }

            public Stream Port { get; }

            public Reader Reader { get; }

            public void Close()
            {
                Reader.Dispose();
                Port.Close();
            }

            public void AcceptConnect(DataStream serviceData)
            {
                _builder.Connected(this, serviceData);
            }

            /// <summary>
            /// Other packets and transport errors before the Connect reply are ignored; the timer
            /// then ends the attempt.
            /// </summary>
            public void AcceptMessage(DataStream serviceData)
            {
            }

            public void AcceptTransportError()
            {
            }
        }
    }
}
