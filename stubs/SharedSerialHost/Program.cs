// Stand-in shared serial host, run as a program: SharedSerialHost [--port N] [--ports FILE]
// It serves on 127.0.0.1, port N (else SHARED_SERIAL_HOST_PORT, else 6670), with the port table FILE
// (else SHARED_SERIAL_HOST_PORTS, else SharedSerialHost.ports beside the program), and ends once its
// last client has left, or after a minute when no client came (as SharedSerialHostActivation starts it).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SharedSerialHost
{
    public static class Program
    {
        public const string PortSetting = "SHARED_SERIAL_HOST_PORT";
        public const string PortTableSetting = "SHARED_SERIAL_HOST_PORTS";

        public static int Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable(PortSetting), out var configured) ? configured : SharedSerialHost.DefaultPort;
            string portTable = Environment.GetEnvironmentVariable(PortTableSetting);
            if (string.IsNullOrEmpty(portTable))
            {
                portTable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharedSerialHost.ports");
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--ports") portTable = args[i + 1];
            }

            var unused = new ManualResetEvent(false);
            using (var host = new SharedSerialHost(port, portTable))
            {
                host.Unused += () => unused.Set();
                try
                {
                    host.Start();
                }
                catch (SocketException e)
                {
                    // Another host serves on the port already.
                    Console.Error.WriteLine("Shared serial host: " + e.Message);
                    return 1;
                }
                while (!unused.WaitOne(TimeSpan.FromMinutes(1)) && host.HadClient)
                {
                }
            }
            return 0;
        }
    }
}
