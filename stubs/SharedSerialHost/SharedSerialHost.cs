// Stand-in for the shared serial host, the separate program that owns the machine's serial ports so
// that several programs can use them (a host program, not rebuilt). It speaks the protocol that
// Obtanix.Servlink/src/Serial/SharedSerialClient.cs defines, on 127.0.0.1. Its ports come from its
// port table, read again at each request: one port a line, "name address port bit-rate", the TCP
// endpoint of the Servlink device on that port's line (the device stand-in, stubs/ServlinkDevice) and
// the bit rate the line runs at. Without a table file, each of the machine's serial ports leads to
// 127.0.0.1, port SERVLINK_DEVICE_PORT (else 666), at 115200. An opened port is a TCP connection to its
// device: bytes sent at another bit rate than the line's are lost, and when the device closes its side
// (it restarts), the port's connection is closed. It stops listening once its last client has left.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SharedSerialHost
{
    public sealed class SharedSerialHost : IDisposable
    {
        public const int DefaultPort = 6670;

        private sealed class Line
        {
            public string Name;
            public string Address;
            public int Port;
            public int BitRate;
        }

        private readonly object _lock = new object();
        private readonly TcpListener _listener;
        private readonly HashSet<string> _openPorts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private int _clientCount;
        private volatile bool _isStopped;

        public SharedSerialHost(int port, string portTablePath)
        {
            PortTablePath = portTablePath;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public string PortTablePath { get; }

        public bool HadClient { get; private set; }

        /// <summary>The last client has left; the host no longer listens.</summary>
        public event Action Unused;

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true, Name = "Shared serial host" }.Start();
        }

        public void Dispose()
        {
            _isStopped = true;
            _listener.Stop();
        }

        private void AcceptClients()
        {
            while (!_isStopped)
            {
                TcpClient connection;
                try
                {
                    connection = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                connection.NoDelay = true;
                new Thread(() => Serve(connection)) { IsBackground = true, Name = "Shared serial host client" }.Start();
            }
        }

        private void Serve(TcpClient connection)
        {
            using (connection)
            {
                try
                {
                    var stream = connection.GetStream();
                    var request = ReadLine(stream);
                    if (request == null || _isStopped)
                    {
                        return;
                    }
                    if (request[0] == "PORTS")
                    {
                        ServeClient(stream);
                    }
                    else if (request[0] == "OPEN" && request.Length == 3)
                    {
                        ServePort(stream, request[1], int.Parse(request[2]));
                    }
                    else
                    {
                        WriteLine(stream, "ERROR", "Unknown request " + request[0]);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is FormatException)
                {
                }
            }
        }

        /// <summary>A client's control connection: its PORTS requests, until it closes.</summary>
        private void ServeClient(Stream stream)
        {
            lock (_lock)
            {
                // A client that came as the last one left finds the host stopped: it starts another.
                if (_isStopped)
                {
                    return;
                }
                _clientCount++;
                HadClient = true;
            }
            try
            {
                var request = new[] { "PORTS" };
                while (request != null)
                {
                    if (request[0] == "PORTS")
                        WriteLine(stream, new[] { "PORTS" }.Concat(ReadPortTable().Select(line => line.Name)).ToArray());
                    else
                        WriteLine(stream, "ERROR", "Unknown request " + request[0]);
                    request = ReadLine(stream);
                }
            }
            finally
            {
                bool unused;
                lock (_lock)
                {
                    unused = --_clientCount == 0;
                    if (unused)
                    {
                        Dispose();
                    }
                }
                if (unused)
                {
                    Unused?.Invoke();
                }
            }
        }

        /// <summary>A port connection: relays the port's bytes to and from its device while both sides are open.</summary>
        private void ServePort(Stream stream, string name, int bitRate)
        {
            var line = ReadPortTable().FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            if (line == null)
            {
                WriteLine(stream, "ERROR", "No port " + name);
                return;
            }
            lock (_lock)
            {
                // A port its last user has just closed may still be being released: its line ends only
                // once both of its relay threads have, which on a busy machine takes well over a second.
                var deadline = DateTime.UtcNow.AddSeconds(15);
                while (_openPorts.Contains(line.Name) && DateTime.UtcNow < deadline)
                {
                    Monitor.Wait(_lock, 100);
                }
                if (!_openPorts.Add(line.Name))
                {
                    WriteLine(stream, "ERROR", name + " is in use");
                    return;
                }
            }
            try
            {
                TcpClient device;
                try
                {
                    device = new TcpClient(line.Address, line.Port) { NoDelay = true };
                }
                catch (SocketException)
                {
                    WriteLine(stream, "ERROR", "No device answers on " + name);
                    return;
                }
                using (device)
                {
                    WriteLine(stream, "OK");
                    bool sameRate = bitRate == line.BitRate;
                    var deviceStream = device.GetStream();
                    var fromDevice = new Thread(() =>
                    {
                        Copy(deviceStream, stream, sameRate);
                        // The device's side is gone (it restarts): so is the port's line.
                        stream.Close();
                    }) { IsBackground = true, Name = "Shared serial host line " + name };
                    fromDevice.Start();
                    Copy(stream, deviceStream, sameRate);
                    device.Close();
                    fromDevice.Join();
                }
            }
            finally
            {
                lock (_lock)
                {
                    _openPorts.Remove(line.Name);
                    Monitor.PulseAll(_lock);
                }
            }
        }

        /// <summary>Until the source ends; bytes at the wrong bit rate are read and lost.</summary>
        private static void Copy(Stream source, Stream destination, bool deliver)
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (deliver)
                    {
                        destination.Write(buffer, 0, count);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private List<Line> ReadPortTable()
        {
            if (File.Exists(PortTablePath))
            {
                return File.ReadAllLines(PortTablePath)
                    .Select(text => text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    .Where(fields => fields.Length == 4 && !fields[0].StartsWith("#"))
                    .Select(fields => new Line { Name = fields[0], Address = fields[1], Port = int.Parse(fields[2]), BitRate = int.Parse(fields[3]) })
                    .ToList();
            }
            int devicePort;
            if (!int.TryParse(Environment.GetEnvironmentVariable("SERVLINK_DEVICE_PORT"), out devicePort))
            {
                devicePort = 666;
            }
            return SerialPort.GetPortNames().Select(name => new Line { Name = name, Address = "127.0.0.1", Port = devicePort, BitRate = 115200 }).ToList();
        }

        /// <summary>One line's fields, or null at the end of the stream; read byte by byte, so none of the port's bytes after it is taken.</summary>
        private static string[] ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int next;
            while ((next = stream.ReadByte()) != '\n')
            {
                if (next < 0)
                {
                    return null;
                }
                bytes.Add((byte)next);
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).Split('\t');
        }

        private static void WriteLine(Stream stream, params string[] fields)
        {
            var bytes = Encoding.UTF8.GetBytes(string.Join("\t", fields) + "\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
