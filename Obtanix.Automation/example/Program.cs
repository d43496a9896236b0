/*
 * Writes a SID into a temporary folder, starts a local XCP slave and opens an XCP-over-TCP session
 * that reads its interface from that folder. Through the session it writes and reads Motor.Speed
 * and Motor.Hours, saves the group Pump to a settings file, compares the device with it, changes
 * Speed and loads the file back. After the session and device are closed, the same file is opened
 * offline with the SID. The SID must exist before the session opens, and the settings file must be
 * saved before it is compared, loaded or opened.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Obtanix.Automation;
using Obtanix.Utility;

namespace AutomationExample
{
    /// <summary>
    /// A script as a user writes one: connects to a device, reads and writes values, saves its
    /// settings, compares them with the device and loads them back, then reads the file offline.
    /// The device is the stand-in XCP slave on 127.0.0.1; its SID is written to a folder first.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Only Motor.Speed is in the group Pump, so the saved file holds Speed but not Hours.
        /// </summary>
        private const string Sid = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""MyApp Version-1"" Identifier=""MyApp_1.0"">
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties XcpAddress=""69632"" /><InitialValue>100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId></DataItem>
    <DataItem Name=""Hours""><Integer Size=""32"" IsSigned=""false"" /><CommunicationProperties XcpAddress=""69640"" /></DataItem>
  </Namespace>
  <Group Name=""Pump""><Parameter>Motor.Speed</Parameter></Group>
</ServiceInterfaceDefinition>";

        private static int Main()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AutomationExample");
            Directory.CreateDirectory(folder);
            WriteSid(Path.Combine(folder, "MyApp_1.0.sid"));
            string settingsFile = Path.Combine(folder, "pump.wset");

            // The usings close the session, then the network, then the device, in reverse order of
            // creation.
            using (var device = new XcpSlave.XcpSlave(0))
            {
                device.Start();

                using (IpNetwork network = Tasks.CreateIpNetwork())
                using (Session session = network.CreateXcpTcpSession("127.0.0.1", device.Port, folder))
                {
                    Console.WriteLine("Connected to " + session.ApplicationIdentifier);
                    // WriteValues returns one result per name, joined here into bracketed items.
                    Console.WriteLine("Write Speed=1200, Hours=5: [" + string.Join("] [", session.WriteValues(new[] { "Motor.Speed", "Motor.Hours" }, new[] { "1200", "5" })) + "]");
                    foreach (Value value in session.ReadValues(new[] { "Motor.Speed", "Motor.Hours" }))
                        Console.WriteLine("Read: " + value + " " + value.ErrorMessage);

                    session.SaveSettings(settingsFile, new[] { "Pump" }, "Saved by the example");
                    // Speed is 1200 when saved; writing 900 next makes the device differ from the
                    // file, and LoadSettings then writes the saved value back, so the last read
                    // shows 1200 again.
                    Console.WriteLine("Settings saved; device matches: " + session.DeviceSettingsMatch(settingsFile, new[] { "Pump" }));
                    session.WriteValues(new[] { "Motor.Speed" }, new[] { "900" });
                    Console.WriteLine("Speed changed; device matches: " + session.DeviceSettingsMatch(settingsFile, new[] { "Pump" }));
                    session.LoadSettings(settingsFile, true);
                    Console.WriteLine("Settings loaded; Speed: " + session.ReadValues(new[] { "Motor.Speed" })[0]);
                }
            }

            // Needs only the file and the SID, with no device or session.
            using (Settings settings = Tasks.OpenSettings(settingsFile, Path.Combine(folder, "MyApp_1.0.sid")))
            {
                Console.WriteLine("Offline, the file holds Speed " + settings.GetValue("Motor.Speed"));
            }
            return 0;
        }

        private static void WriteSid(string path)
        {
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // The gzip stream and the FormattedStream are built over the same file stream;
                // formatted.Close() runs inside the using, before the file is disposed.
                var formatted = new FormattedStream(file, new GZipStream(file, CompressionMode.Compress), FormattedStream.FormatTypes.Sid, 1);
                byte[] bytes = Encoding.UTF8.GetBytes(Sid);
                formatted.Write(bytes, 0, bytes.Length);
                formatted.Close();
            }
        }
    }
}
