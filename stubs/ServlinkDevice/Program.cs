// Stand-in Servlink device, run as a program: ServlinkDevice [sid-file] [--address A] [--port N]
// The SID defaults to Demo.sid.xml beside the program, the address to 127.0.0.1, the port to the
// SERVLINK_DEVICE_PORT environment variable, else 666 (the code's default Servlink port).
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace ServlinkDevice
{
    public static class Program
    {
        public const string PortSetting = "SERVLINK_DEVICE_PORT";

        public static int Main(string[] args)
        {
            string sidPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Demo.sid.xml");
            var address = IPAddress.Loopback;
            int port = int.TryParse(Environment.GetEnvironmentVariable(PortSetting), out var configured) ? configured : ServlinkDevice.DefaultPort;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--address" && i + 1 < args.Length) address = IPAddress.Parse(args[++i]);
                else if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else sidPath = args[i];
            }
            using (var device = new ServlinkDevice(sidPath, address, port))
            {
                device.Start();
                Console.WriteLine("Servlink device " + device.Sid.Identifier + " on " + address + ":" + device.Port);
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
