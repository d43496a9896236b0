/*
 * Checks device sessions whose behaviour depends on sections of the SID. Each test runs against a
 * device it starts itself: a Servlink device on a loopback address with one account, an XCP slave
 * guarded by seed and key, or CANopen nodes on a loopback CAN bus. The CANopen tests register the
 * bus as a named adapter before opening a CAN network by that name. They unregister it in finally,
 * so a failed assert does not leave the adapter behind. A session write returns one message per
 * item, empty on success. Each written value is then checked in the device's own memory or object.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using LoopbackCan;
using Xunit;

namespace Obtanix.Automation.Tests
{
    /// <summary>
    /// Device jobs that rest on sections of the device's SID: the account login a Servlink SID asks
    /// for, the seed-and-key library an XCP SID names, and the logic managers and structures of a CANopen SID.
    /// </summary>
    public sealed class SidSectionTests : IDisposable
    {
        /// <summary>
        /// A new bench for each test, released by Dispose.
        /// </summary>
        private readonly Bench _bench = new Bench();

        public void Dispose()
        {
            _bench.Dispose();
        }

        [Fact]
        public void LogsInToAServlinkDeviceWithTheAccountItsSidAsksFor()
        {
            // The same path feeds the device, and the session finds the SID in the bench folder.
            string sid = _bench.PathOf("secure.sid.xml");
            // Writing Trip requires security level 3, which the account protocol names Admin. The
            // SID gives Trip an initial value of 10.
            File.WriteAllText(sid, @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Secure Version-1"" Identifier=""Secure-1"">
  <SecurityProtocol Type=""Account""><Level Number=""3"" Name=""Admin"" /></SecurityProtocol>
  <DataItem Name=""Trip"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties Handle=""257"" /><InitialValue>10</InitialValue><Security Operation=""Write"" Level=""3"" /></DataItem>
</ServiceInterfaceDefinition>");
            // The device listens on this loopback address and the default Servlink port, which is
            // where the session below connects.
            using (var device = new ServlinkDevice.ServlinkDevice(sid, IPAddress.Parse("127.0.0.67"), ServlinkDevice.ServlinkDevice.DefaultPort))
            {
                // The account maps a user name to its password and level. Level 3 is the level
                // Trip's write operation demands.
                device.Accounts["service"] = Tuple.Create("secret", 3);
                device.Start();
                using (var network = Tasks.CreateIpNetwork())
                using (var session = network.CreateServlinkTcpSession("127.0.0.67", _bench.Folder, "service", "secret"))
                {
                    // The empty message means the write succeeded, which needs the login with the
                    // service account.
                    Assert.Equal(new[] { "" }, session.WriteValues(new[] { "Trip" }, new[] { "20" }));
                    Assert.Equal("20", device.GetValue("Trip"));
                    // The session logs in exactly once for the write.
                    Assert.Equal(1, device.RequestCount("LogIn"));
                }
            }
        }

        [Fact]
        public void UnlocksAnXcpDeviceWithTheSeedAndKeyLibraryItsSidNames()
        {
            // The SID in a folder of its own, naming the library beside it.
            string folder = Directory.CreateDirectory(_bench.PathOf("secured")).FullName;
            // The SID names its library by a path relative to its own folder, so lib must sit
            // beside the SID.
            Directory.CreateDirectory(Path.Combine(folder, "lib"));
            // The XCP fixture SID gets the seed-and-key configuration inserted before its closing
            // tag, naming the same library for both 64-bit and 32-bit.
            _bench.WriteSid(Path.Combine("secured", "MyApp_1.0.sid"), Bench.XcpSidXml.Replace("</ServiceInterfaceDefinition>",
                @"<XcpApplicationProtocolConfiguration x64SeedAndKeyFunctionDllPath=""lib/libxcpseedkey.so"" x86SeedAndKeyFunctionDllPath=""lib/libxcpseedkey.so"" />
</ServiceInterfaceDefinition>"));
            using (var slave = _bench.StartXcpSlave())
            {
                // With calibration paging protected, the session must unlock with seed and key
                // before it can write.
                slave.ProtectedResources = XcpSlave.XcpSlave.CalPag;
                using (var network = Tasks.CreateIpNetwork())
                {
                    // While the library is missing the SID can't be used: the connect fails at once.
                    var connect = Task.Run(() => network.CreateXcpTcpSession("127.0.0.1", slave.Port, folder));
                    // WaitOne caps the wait at ten seconds, so a connect that hangs fails the test
                    // instead of blocking it.
                    Assert.True(((IAsyncResult)connect).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
                    // Task.Exception wraps the failure in an AggregateException, so the session's
                    // own message is on InnerException.
                    Assert.StartsWith("Failed to connect: The SID MyApp_1.0", connect.Exception.InnerException.Message);
                }
                // Copying the built library into lib is the only change made before the second
                // connect.
                File.Copy(Path.Combine(Bench.OutputFolder, "libxcpseedkey.so"), Path.Combine(folder, "lib", "libxcpseedkey.so"));
                using (var network = Tasks.CreateIpNetwork())
                using (var session = network.CreateXcpTcpSession("127.0.0.1", slave.Port, folder))
                {
                    // A single empty message means Motor.Speed was written after the unlock.
                    Assert.Equal(new[] { "" }, session.WriteValues(new[] { "Motor.Speed" }, new[] { "-5" }));
                    // The slave holds Speed as two little-endian bytes at Bench.Speed, read here
                    // as a signed 16-bit value.
                    Assert.Equal(-5, BitConverter.ToInt16(slave.Read(Bench.Speed, 2), 0));
                }
            }
        }

        [Fact]
        public void ReadsAndWritesTheLogicManagerOfACanOpenNode()
        {
            // This logic manager has no InitialValue. Its value lives in the node object named by
            // the CANopen multiplexor, with the three inputs drawn from the Inputs enumeration.
            _bench.WriteSid("pump.sid", @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"">
  <Enumeration Name=""Inputs""><Element Name=""Start"" Value=""1"" /><Element Name=""Stop"" Value=""2"" /><Element Name=""Alarm"" Value=""3"" /></Enumeration>
  <LogicManager Name=""Pump.Logic"" DelayOnText=""Delay on"" DelayOffText=""Delay off"" DelayUnits=""ms"">
    <CommunicationProperties CANopenMultiplexor=""2162689"" /><Input Enumeration=""Inputs"" /><Input Enumeration=""Inputs"" /><Input Enumeration=""Inputs"" />
  </LogicManager>
</ServiceInterfaceDefinition>");
            // The node and the session share this in-memory bus through the adapter registered
            // below.
            var bus = new LoopbackBus();
            using (var node = new CanOpenNode.CanOpenNode(bus, 5, 368, 1234, "5418-1234"))
            {
                // Delays 100 and 200 ms; Input(Start) Or NotInput(Alarm) And Always; inputs Start, Alarm, Stop.
                node.SetObject(0x210001, BitConverter.GetBytes(100u).Concat(BitConverter.GetBytes(200u)).Concat(new byte[] { 2, 1, 3, 0, 1 })
                    .Concat(new[] { 1, 3, 2 }.SelectMany(BitConverter.GetBytes)).ToArray(), true);
                // Registers the bus as the channel that CreateCanNetwork finds under the name
                // Loopback - automation. The registration must be undone in finally.
                var adapter = LoopbackCanChannelBuilder.Register(bus, "automation");
                // The node starts only after its object is seeded, so the session's first read
                // sees the prepared bytes.
                node.Start();
                try
                {
                    using (var network = Tasks.CreateCanNetwork("Loopback - automation", CanBaudRate.Baud_250KBit))
                    using (var session = network.CreateCanOpenSession("", 5f, _bench.Folder))
                    {
                        // Single fails unless exactly one result comes back for the one name asked
                        // for.
                        var logic = session.ReadLogicManagerValues(new[] { "Pump.Logic" }).Single();
                        // An empty error message marks a successful read.
                        Assert.Equal("", logic.ErrorMessage);
                        // The seeded selectors 1, 3 and 2 read back as the names Start, Alarm and
                        // Stop from the Inputs enumeration.
                        Assert.Equal(new object[] { 100u, 200u, "Input", "Or", "NotInput", "And", "Always", "Start", "Alarm", "Stop" },
                            new object[] { logic.DelayOn, logic.DelayOff, logic.UnaryOperator1, logic.BinaryOperator1, logic.UnaryOperator2,
                                logic.BinaryOperator2, logic.UnaryOperator3, logic.InputSelector1, logic.InputSelector2, logic.InputSelector3 });

                        // Same argument order as the offline setting: three selectors, three unary
                        // operators, two binary operators, then the delays 5 and 6.
                        var written = new LogicManagerValue("Stop", "Start", "Alarm", "NotInput", "Input", "None", "Xor", "Or", 5, 6);
                        // One empty message: the single logic manager was written.
                        Assert.Equal(new[] { "" }, session.WriteLogicManager(new[] { "Pump.Logic" }, new[] { written }));

                        // The object holds the two delays as 4-byte little-endian unsigned ints,
                        // then five single bytes, then the three selectors as 4-byte ints. The
                        // selectors carry their Inputs values: Stop 2, Start 1, Alarm 3.
                        Assert.Equal(BitConverter.GetBytes(5u).Concat(BitConverter.GetBytes(6u)).Concat(new byte[] { 3, 2, 2, 1, 0 })
                            .Concat(new[] { 2, 1, 3 }.SelectMany(BitConverter.GetBytes)), node.GetObject(0x210001));
                    }
                }
                finally
                {
                    // Unregistered even when an assert throws, so the named channel does not
                    // outlive the test.
                    adapter.Unregister();
                }
            }
        }

        [Fact]
        public void ReadsAndWritesAStructureFieldOfACanOpenNode()
        {
            // Pump.Config packs an unsigned byte Mode and a signed 16-bit Limit, capped at 3000,
            // into one CANopen object.
            _bench.WriteSid("pump.sid", @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"">
  <Structure Name=""Pump.Config"" Access=""ReadWrite"">
    <CommunicationProperties CANopenMultiplexor=""2228225"" />
    <DataItem Name=""Mode"" Access=""ReadWrite""><Integer Size=""8"" IsSigned=""false"" /></DataItem>
    <DataItem Name=""Limit"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><Maximum><Constant>3000</Constant></Maximum></DataItem>
  </Structure>
</ServiceInterfaceDefinition>");
            var bus = new LoopbackBus();
            using (var node = new CanOpenNode.CanOpenNode(bus, 5, 368, 1234, "5418-1234"))
            {
                // Seeds Mode 4 and Limit -300 in field order: one byte, then two little-endian
                // bytes.
                node.SetObject(0x220001, new byte[] { 4 }.Concat(BitConverter.GetBytes((short)-300)).ToArray(), true);
                var adapter = LoopbackCanChannelBuilder.Register(bus, "automation");
                node.Start();
                try
                {
                    using (var network = Tasks.CreateCanNetwork("Loopback - automation", CanBaudRate.Baud_250KBit))
                    using (var session = network.CreateCanOpenSession("", 5f, _bench.Folder))
                    {
                        // A field is written on its structure as read, so not before the structure is read.
                        Assert.Equal(new[] { "Value for Pump.Config not available." }, session.WriteValues(new[] { "Pump.Config.Limit" }, new[] { "1200" }));
                        // Reading the structure makes its values available, so later field writes
                        // can succeed.
                        var values = session.ReadValues(new[] { "Pump.Config.Mode", "Pump.Config.Limit" });
                        // Data is converted to long so the comparison does not depend on the boxed
                        // type of each field.
                        Assert.Equal(new object[] { "", "", 4L, -300L }, new object[] { values[0].ErrorMessage, values[1].ErrorMessage, Convert.ToInt64(values[0].Data), Convert.ToInt64(values[1].Data) });

                        // A field's value is checked as any setting's, and the device keeps its structure.
                        Assert.Equal(new[] { "5000 is out of range for Pump.Config.Limit (Range: -32768 to 3000)." }, session.WriteValues(new[] { "Pump.Config.Limit" }, new[] { "5000" }));
                        // 5000 is above the SID's Maximum of 3000, so the write is refused and the
                        // node object still holds the seeded bytes.
                        Assert.Equal(new byte[] { 4 }.Concat(BitConverter.GetBytes((short)-300)), node.GetObject(0x220001));

                        // The other field keeps the value read.
                        Assert.Equal(new[] { "" }, session.WriteValues(new[] { "Pump.Config.Limit" }, new[] { "1200" }));
                        // The whole structure goes back to the node: Mode keeps the 4 that was
                        // read, and Limit becomes 1200.
                        Assert.Equal(new byte[] { 4 }.Concat(BitConverter.GetBytes((short)1200)), node.GetObject(0x220001));
                    }
                }
                finally
                {
                    // Unregistered in finally here as well, whatever the asserts did.
                    adapter.Unregister();
                }
            }
        }
    }
}
