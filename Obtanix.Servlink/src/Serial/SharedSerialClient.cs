// The shared serial host and its clients, as this implementation defines them: the host listens on
// 127.0.0.1, TCP port SHARED_SERIAL_HOST_PORT (default 6670). Each exchange is one line of UTF-8 text
// each way, ending in "\n", its fields separated by tabs (\t below).
//
//   Control connection: one per client, held while the client is open; the host serves while it has one.
//     PORTS                   -> PORTS\tname\tname...   the ports the host offers now
//   Port connection: one per open port.
//     OPEN\tname\tbit rate    -> OK, or ERROR\treason    an unknown port, one in use, no device on its line
//     After OK the connection carries the port's bytes both ways until either side closes it; the host
//     closes it when the line to the device is lost (as the device restarts). Bytes sent at another bit
//     rate than the device's do not get through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// A client of the shared serial host, the separate program that owns the machine's serial
    /// ports so that several programs can use them (see SharedSerialHostActivation).
    /// </summary>
    public class SharedSerialClient
    {
        public const string HostPortSetting = "SHARED_SERIAL_HOST_PORT";
        public const int DefaultHostPort = 6670;

        private readonly object _lock = new object();
        private readonly TcpClient _control;

        internal SharedSerialClient(TcpClient control)
        {
            _control = control;
        }

        /// <summary>The serial ports the host offers now; none once closed.</summary>
        public string[] PortNames
        {
            get
            {
                lock (_lock)
                {
                    if (IsClosed)
                    {
                        return new string[0];
                    }
                    try
                    {
                        return Exchange(_control.GetStream(), "PORTS").Skip(1).ToArray();
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        System.Diagnostics.Trace.WriteLine("The shared serial host is lost: " + e.Message, "Servlink");
                    }
                }
                Close();
                return new string[0];
            }
        }

        public bool IsClosed { get; private set; }

        public event Action Closed;

        public void Close()
        {
            lock (_lock)
            {
                if (IsClosed)
                {
                    return;
                }
                IsClosed = true;
                _control.Close();
            }
            Closed?.Invoke();
        }

        /// <summary>Opens the port at the bit rate; the stream carries its bytes, and closing it closes the port.</summary>
        /// <exception cref="IOException">The host refused the port, or is gone.</exception>
        public Stream OpenPort(string portName, int bitRate)
        {
            if (IsClosed)
            {
                throw new IOException(SharedSerialHostActivation.HostUnavailableMessage);
            }
            TcpClient connection;
            try
            {
                connection = ConnectToHost();
            }
            catch (SocketException e)
            {
                throw new IOException(SharedSerialHostActivation.HostUnavailableMessage, e);
            }
            try
            {
                var stream = connection.GetStream();
                var reply = Exchange(stream, "OPEN\t" + portName + "\t" + bitRate);
                if (reply[0] != "OK")
                {
                    throw new IOException(portName + ": " + (reply.Length > 1 ? reply[1] : string.Join(" ", reply)));
                }
                return stream;
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        internal static int HostPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable(HostPortSetting), out port) ? port : DefaultHostPort;
            }
        }

        internal static TcpClient ConnectToHost()
        {
            return new TcpClient(IPAddress.Loopback.ToString(), HostPort) { NoDelay = true };
        }

        /// <summary>Sends one line and reads the reply's fields; the reply is read byte by byte, so none of the port's bytes after it is taken.</summary>
        internal static string[] Exchange(Stream stream, string line)
        {
            var request = Encoding.UTF8.GetBytes(line + "\n");
            stream.Write(request, 0, request.Length);
            stream.Flush();
            var reply = new List<byte>();
            int next;
            while ((next = stream.ReadByte()) != '\n')
            {
                if (next < 0)
                {
                    throw new IOException("The shared serial host closed the connection.");
                }
                reply.Add((byte)next);
            }
            return Encoding.UTF8.GetString(reply.ToArray()).Split('\t');
        }
    }
}
