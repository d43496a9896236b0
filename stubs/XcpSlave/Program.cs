// Stand-in for an XCP device (stubs/XcpSlave), as a program: "mono XcpSlave.exe [port] [identification]"
// serves XcpSlave on 127.0.0.1 (default port 13400, identification MyApp_1.0) until Enter is pressed.
using System;

namespace XcpSlave
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var slave = new XcpSlave(args.Length > 0 ? int.Parse(args[0]) : XcpSlave.DefaultPort))
            {
                if (args.Length > 1)
                    slave.Identification = args[1];
                slave.Start();
                Console.WriteLine("XCP slave '{0}' on 127.0.0.1:{1}; flash at 0x{2:X8}, RAM at 0x{3:X8}. Enter stops it.",
                    slave.Identification, slave.Port, slave.BaseAddress, slave.RamAddress);
                Console.ReadLine();
            }
        }
    }
}
