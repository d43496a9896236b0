// Stand-in for a CAN bus (part of the loopback CAN adapter stand-in): every frame sent through one
// port reaches every other port attached to the bus, in the order sent, on that port's own receive
// thread, as an adapter raises what it hears on the wire.
using System;
using System.Collections.Generic;
using System.Threading;
using Obtanix.Can;

namespace LoopbackCan
{
    public sealed class LoopbackBus
    {
        readonly List<LoopbackBusPort> _ports = new List<LoopbackBusPort>();

        /// <summary>A new port on the bus; received frames are handed to the callback.</summary>
        public LoopbackBusPort Attach(Action<CanIdentifier, byte[]> received)
        {
            var port = new LoopbackBusPort(this, received);
            lock (_ports)
            {
                _ports.Add(port);
            }
            return port;
        }

        internal void Detach(LoopbackBusPort port)
        {
            lock (_ports)
            {
                _ports.Remove(port);
            }
        }

        internal void Transmit(LoopbackBusPort sender, CanIdentifier identifier, byte[] data)
        {
            lock (_ports)
            {
                foreach (var port in _ports)
                {
                    if (port != sender)
                        port.Enqueue(new CanIdentifier(identifier), (byte[])data.Clone());
                }
            }
        }
    }

    /// <summary>One station on a loopback bus.</summary>
    public sealed class LoopbackBusPort : IDisposable
    {
        readonly LoopbackBus _bus;
        readonly Action<CanIdentifier, byte[]> _received;
        readonly Queue<KeyValuePair<CanIdentifier, byte[]>> _queue = new Queue<KeyValuePair<CanIdentifier, byte[]>>();
        readonly Thread _thread;
        bool _disposed;

        internal LoopbackBusPort(LoopbackBus bus, Action<CanIdentifier, byte[]> received)
        {
            _bus = bus;
            _received = received;
            _thread = new Thread(Deliver) { IsBackground = true, Name = "Loopback CAN port" };
            _thread.Start();
        }

        public void Send(CanIdentifier identifier, byte[] data)
        {
            if (_disposed)
                throw new ObjectDisposedException("LoopbackBusPort");
            _bus.Transmit(this, identifier, data);
        }

        /// <summary>Drops the frames received and not yet handed on.</summary>
        public void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }

        internal void Enqueue(CanIdentifier identifier, byte[] data)
        {
            lock (_queue)
            {
                _queue.Enqueue(new KeyValuePair<CanIdentifier, byte[]>(identifier, data));
                Monitor.Pulse(_queue);
            }
        }

        void Deliver()
        {
            while (true)
            {
                KeyValuePair<CanIdentifier, byte[]> frame;
                lock (_queue)
                {
                    while (_queue.Count == 0 && !_disposed)
                        Monitor.Wait(_queue);
                    if (_disposed)
                        return;
                    frame = _queue.Dequeue();
                }
                try
                {
                    _received(frame.Key, frame.Value);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e, "LoopbackCan");
                }
            }
        }

        public void Dispose()
        {
            _bus.Detach(this);
            lock (_queue)
            {
                _disposed = true;
                Monitor.Pulse(_queue);
            }
            if (Thread.CurrentThread != _thread)
                _thread.Join();
        }
    }
}
