using System;
using System.Net.Sockets;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Tcp;

namespace Obtanix.VxService.Tcp
{
    /// <summary>
    /// Opens the TCP link to one device's VxService (host and port of its device identifier) and
    /// wraps it in a Connection. Results arrive on the session's synchronization context.
    /// </summary>
    public sealed class ConnectionBuilder : IDisposable
    {
        private readonly NetworkProperties.DeviceIdentifier _deviceId;
        private int _attempt;

        /// <exception cref="ArgumentException">The identifier names no host.</exception>
        public ConnectionBuilder(NetworkProperties.DeviceIdentifier deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId.Host))
            {
                throw new ArgumentException("The device identifier names no host.", nameof(deviceId));
            }
            _deviceId = deviceId;
        }

        public string Host
        {
            get { return _deviceId.Host; }
        }

        /// <summary>Connects on a pool thread; a later call or Dispose drops the result of an earlier one.</summary>
        public void CreateConnection(Action<Connection> created, Action<Exception> failed)
        {
            int attempt = Interlocked.Increment(ref _attempt);
            var context = SynchronizationContextProvider.Singleton.Context;
            ThreadPool.QueueUserWorkItem(state =>
            {
                Socket socket = null;
                Exception error = null;
                try
                {
                    socket = new TcpClient(_deviceId.Host, _deviceId.Port).Client;
                }
                catch (SocketException e)
                {
                    error = e;
                }
                context.Post(delegate
                {
                    if (attempt != _attempt)
                    {
                        socket?.Close();
                    }
                    else if (socket == null)
                    {
                        failed(error);
                    }
                    else
                    {
                        created(Connection.CreateConnection(socket));
                    }
                }, null);
            });
        }

        public void Dispose()
        {
            Interlocked.Increment(ref _attempt);
        }

        public override string ToString()
        {
            return _deviceId.ToString();
        }
    }
}
