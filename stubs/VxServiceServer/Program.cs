// Stand-in for a device's VxService (a device is not rebuilt): runs VxServiceServer on port 667
// of the given address until Enter is pressed.
using System;
using System.Net;

namespace VxServiceServer
{
    internal static class Program
    {
        /// <summary>Arguments: [address (127.0.0.1) [item number [name:password ...]]].</summary>
        private static void Main(string[] args)
        {
            var server = new VxServiceServer(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"));
            if (args.Length > 1)
            {
                server.ControlInfo["ItemNumber"] = args[1];
            }
            for (int index = 2; index < args.Length; index++)
            {
                var account = args[index].Split(new[] { ':' }, 2);
                server.Accounts[account[0]] = account.Length > 1 ? account[1] : string.Empty;
            }
            server.Start();
            Console.WriteLine("VxService on " + (args.Length > 0 ? args[0] : "127.0.0.1") + ":" + VxServiceServer.DefaultPort + "; Enter stops it.");
            Console.ReadLine();
            server.Dispose();
        }
    }
}
