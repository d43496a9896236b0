/*
 * Runs the script sessions that Tasks networks create against devices hosted in the test process:
 * a Bench XcpSlave reached over TCP and through a LoopbackBus with CAN and CAN FD, a CanOpenNode
 * on a loopback bus, and ServlinkDevice instances over TCP and a serial host port. Each test opens
 * a network and a session in nested using blocks, then reads, writes, saves or loads settings, or
 * saves to non-volatile memory. It checks each result through the session and, where it can,
 * directly in the device's memory. The cancel and close tests post a blocking wait to the shared
 * synchronization context, so a call is still queued when the session is closed or cancelled.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LoopbackCan;
using Obtanix.Can;
using Xunit;

namespace Obtanix.Automation.Tests
{
    /// <summary>
    /// A script's device sessions on the stand-in devices: an XCP slave (over TCP and on a loopback
    /// CAN bus), a Servlink device and a CANopen node, through the networks of Tasks.
    /// </summary>
    public sealed class SessionTests : IDisposable
    {
        /// <summary>
        /// Owns the folder that holds the SIDs and settings files; PathOf gives paths inside it,
        /// and sessions look up their SID there.
        /// </summary>
        private readonly Bench _bench = new Bench();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a freshly started slave
        /// with its initial memory, such as Motor.Speed at 100.
        /// </summary>
        private readonly XcpSlave.XcpSlave _slave;

        public SessionTests()
        {
            _slave = _bench.StartXcpSlave();
        }

        public void Dispose()
        {
            // The slave is disposed before the bench, the reverse of the order in which they were
            // created.
            _slave.Dispose();
            _bench.Dispose();
        }

        [Fact]
        public void ReadsAndWritesTheValuesOfAnXcpDeviceOverTcp()
        {
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // The identifier comes from the slave; the SID lookup uses it, as the failure
                // message checked later shows.
                Assert.Equal("MyApp_1.0", session.ApplicationIdentifier);

                // One error string comes back per name, in order, and is empty on success; a
                // refused name does not stop the other writes.
                var errors = session.WriteValues(new[] { "Motor.Speed", "Motor.Gain", "Motor.Hours", "Motor.Nothing" }, new[] { "-1234", "2.5", "9", "1" });
                var values = session.ReadValues(new[] { "Motor.Speed", "Motor.Gain", "Motor.Hours", "Motor.Nothing" });

                Assert.Equal(new[] { "", "", "Parameter is read-only.", "Parameter cannot be found or is not a supported type." }, errors);
                // The write is checked in the slave's memory, not through the session: two bytes
                // at Bench.Speed are decoded with BitConverter.
                Assert.Equal(-1234, BitConverter.ToInt16(_slave.Read(Bench.Speed, 2), 0));
                // Motor.Hours still reads 7 after the refused write of 9, and the unknown name
                // reads as null Data with an error message rather than throwing.
                Assert.Equal(new object[] { (short)-1234, 2.5f, 7u, null }, values.Select(v => (object)v.Data));
                Assert.Equal("Parameter cannot be found or is not a supported type.", values[3].ErrorMessage);
                // The stand-in has no non-volatile memory to save to: the device answers that it cannot, and the call ends.
                session.SaveToNonvolatileMemory();
            }
        }

        [Fact]
        public void ReadsAndWritesArraysAndLookupTables()
        {
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // One index row of 0, 10, 20 and outputs 7, 8, 9; the array write that follows
                // replaces only the outputs, so the read gives the first index with outputs 4, 5,
                // 6.
                var table = new LookupTableValue(DateTime.Now, "", new[] { new IConvertible[] { 0, 10, 20 } }, new IConvertible[] { 7, 8, 9 });
                Assert.Equal(new[] { "" }, session.WriteLookupTables(new[] { "CurveY" }, new[] { table }));
                Assert.Equal(new[] { "" }, session.WriteArrays(new[] { "CurveY" }, new[] { new[] { "4", "5", "6" } }));

                var read = session.ReadLookupTables(new[] { "CurveY" }).Single();
                Assert.Equal(new[] { 0, 10, 20 }, read.GetVerticalIndexArray<int>());
                Assert.Equal(new[] { 4, 5, 6 }, read.GetOutputArray<int>());
                // The array's ToString joins its elements with a comma and a space.
                Assert.Equal("4, 5, 6", session.ReadArrays(new[] { "CurveY" }).Single().ToString());
            }
        }

        [Fact]
        public void ReadsAndWritesADerivedValueListedBeforeItsBase()
        {
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // Motor.Torque is written and read before Motor.Limit in the same call; Torque
                // comes back as a float and Limit as an Int16.
                Assert.Equal(new[] { "", "" }, session.WriteValues(new[] { "Motor.Torque", "Motor.Limit" }, new[] { "60", "120" }));
                Assert.Equal(new object[] { 60f, (short)120 }, session.ReadValues(new[] { "Motor.Torque", "Motor.Limit" }).Select(v => (object)v.Data));
            }
        }

        [Fact]
        public void WritesFractionalTableValuesInTheCultureOfTheSession()
        {
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // de-DE uses a comma as its decimal separator, so the table's 0.5 and 1.25 read
                // back unchanged only if the session applies this culture on both the write and
                // the read.
                session.Culture = new CultureInfo("de-DE");
                var table = new LookupTableValue(DateTime.Now, "", new[] { new IConvertible[] { 0, 50, 100 } }, new IConvertible[] { 0.5, 1.25, 2.0 });
                Assert.Equal(new[] { "" }, session.WriteLookupTables(new[] { "Ratio" }, new[] { table }));
                Assert.Equal(new[] { 0.5f, 1.25f, 2f }, session.ReadLookupTables(new[] { "Ratio" }).Single().GetOutputArray<float>());
            }
        }

        [Fact]
        public void RefusesValuesTheSidDoesNotAllowAndStaysUsable()
        {
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // Three kinds of refusal: 200 is above Limit's maximum of 150, "warm" is not a
                // Mode enum name, and "abc" is not an Int16.
                var errors = session.WriteValues(new[] { "Motor.Limit", "Motor.Mode", "Motor.Speed" }, new[] { "200", "warm", "abc" });
                // An array must have exactly the element count the SID gives; both too few and too
                // many elements are refused.
                var arrayErrors = session.WriteArrays(new[] { "CurveX", "CurveY" }, new[] { new[] { "4", "5" }, new[] { "4", "5", "6", "7" } });

                Assert.Equal(new[] { "200 is out of range for Motor.Limit (Range: -32768 to 150).", "'warm' is not a valid Int16 Enum value for Motor.Mode.",
                    "'abc' is not a valid Int16 value for Motor.Speed." }, errors);
                Assert.Equal(new[] { "CurveX has 3 elements, not 2.", "CurveY has 3 elements, not 4." }, arrayErrors);
                // Eight bytes from Bench.Mode still read as zero, so none of the refused writes
                // reached the device.
                Assert.Equal(new byte[8], _slave.Read(Bench.Mode, 8));
                // The session stays usable after the refusals: the valid values are written, while
                // Speed keeps 100 and CurveY keeps 1, 2, 3.
                Assert.Equal(new[] { "", "" }, session.WriteValues(new[] { "Motor.Limit", "Motor.Mode" }, new[] { "150", "Hot" }));
                Assert.Equal(new object[] { (short)150, "Hot", (short)100 },
                    session.ReadValues(new[] { "Motor.Limit", "Motor.Mode", "Motor.Speed" }).Select(v => (object)v.Data));
                Assert.Equal("1, 2, 3", session.ReadArrays(new[] { "CurveY" }).Single().ToString());
            }
        }

        [Fact]
        public void ReadsTheEventListAndReportsLogicManagersTheDeviceDoesNotHold()
        {
            // Device memory is seeded before the session opens: EventState gets an int 7 followed
            // by a short 2, and EventList gets the ushorts 11, 5, 12, 1.
            _slave.Write(Bench.EventState, BitConverter.GetBytes(7).Concat(BitConverter.GetBytes((short)2)).ToArray());
            _slave.Write(Bench.EventList, new ushort[] { 11, 5, 12, 1 }.SelectMany(BitConverter.GetBytes).ToArray());
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                var events = session.ReadEvents("Events.Alarms");
                var logicManager = session.ReadLogicManagerValues(new[] { "Logic1" }).Single();

                // The list reads back as two events, identifiers 11 and 12, and the first event
                // has 5 occurrences.
                Assert.Equal(new object[] { (ushort)11, (ushort)12 }, events.Data.Select(e => (object)e.GetAttributeValue("Identifier")));
                Assert.Equal((ushort)5, events.Data[0].GetAttributeValue("Occurrences"));
                // An unknown logic manager gives an error message in its result, while an unknown
                // event name throws ArgumentException.
                Assert.Equal("Logic Manager parameter cannot be found or is not a supported type.", logicManager.ErrorMessage);
                Assert.Throws<ArgumentException>(() => session.ReadEvents("Events.Nothing"));
            }
        }

        [Fact]
        public void SavesLoadsAndComparesTheSettingsOfADevice()
        {
            string file = _bench.PathOf("pump.wset");
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // The Pump group's values are saved along with the note "Commissioning", which
                // SettingsFile reads back from the file.
                session.SaveSettings(file, new[] { "Pump" }, "Commissioning");
                Assert.Equal("Commissioning", new Obtanix.Settings.SettingsFile(file).Notes);
                Assert.True(session.DeviceSettingsMatch(file, new[] { "Pump" }));

                // A single changed value is enough to make the comparison with the file fail.
                session.WriteValues(new[] { "Motor.Speed" }, new[] { "321" });
                Assert.False(session.DeviceSettingsMatch(file, new[] { "Pump" }));

                // Loading writes the file's values back, so Speed returns to 100 and the
                // comparison matches again.
                session.LoadSettings(file, true);
                Assert.Equal((short)100, session.ReadValues(new[] { "Motor.Speed" }).Single().Data);
                Assert.True(session.DeviceSettingsMatch(file, new[] { "Pump" }));

                // An unknown group name throws a plain Exception rather than writing a file.
                var failure = Assert.Throws<Exception>(() => session.SaveSettings(_bench.PathOf("other.wset"), new[] { "Nothing" }, ""));
                Assert.Equal("Invalid group name: Nothing", failure.Message);
            }
        }

        [Fact]
        public void ReadsAnXcpDeviceOnACanAndACanFdNetwork()
        {
            var bus = new LoopbackBus();
            // The CanPort connects the slave to the bus with the same pair of identifiers, in the
            // same order, as the sessions below; disposing it ends the connection after both
            // networks.
            using (new XcpSlave.CanPort(_slave, bus, new CanIdentifier(false, 0x7E0), new CanIdentifier(false, 0x7E8)))
            {
                // The bus is registered under "automation", which networks open as "Loopback -
                // automation"; the finally block unregisters it even when an assertion fails.
                var adapter = LoopbackCanChannelBuilder.Register(bus, "automation");
                try
                {
                    using (var network = Tasks.CreateCanNetwork("Loopback - automation", CanBaudRate.Baud_500KBit))
                    using (var session = network.CreateXcpSession(0x7E0, false, 0x7E8, false, _bench.Folder))
                    {
                        Assert.Equal((short)100, session.ReadValues(new[] { "Motor.Speed" }).Single().Data);
                    }
                    // A CAN FD network on the same bus and slave; the write is then checked as a
                    // float in the slave's memory at Bench.Gain.
                    using (var network = Tasks.CreateCanFdNetwork("Loopback - automation", ArbitrationBaudRate.Baud_500KBit, DataBaudRate.Baud_2MBit))
                    using (var session = network.CreateXcpSession(0x7E0, false, 0x7E8, false, _bench.Folder))
                    {
                        Assert.Equal(new[] { "" }, session.WriteValues(new[] { "Motor.Gain" }, new[] { "0.5" }));
                        Assert.Equal(0.5f, BitConverter.ToSingle(_slave.Read(Bench.Gain, 4), 0));
                    }
                }
                finally
                {
                    adapter.Unregister();
                }
            }
        }

        [Fact]
        public void ReadsAndWritesACanOpenNode()
        {
            // The SID's one item, Motor.Speed, is a signed 16-bit integer at multiplexor 2097153,
            // which is 0x200001, the object seeded on the node; its identifier matches the node's
            // last constructor argument.
            _bench.WriteSid("pump.sid", @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-1"" Identifier=""5418-1234"">
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties CANopenMultiplexor=""2097153"" /></DataItem>
  </Namespace>
</ServiceInterfaceDefinition>");
            var bus = new LoopbackBus();
            using (var node = new CanOpenNode.CanOpenNode(bus, 5, 368, 1234, "5418-1234"))
            {
                // The node's object is set to 1500 before the node starts, so the first read sees
                // that value.
                node.SetObject(0x200001, BitConverter.GetBytes((short)1500), true);
                var adapter = LoopbackCanChannelBuilder.Register(bus, "automation");
                node.Start();
                try
                {
                    using (var network = Tasks.CreateCanNetwork("Loopback - automation", CanBaudRate.Baud_250KBit))
                    using (var session = network.CreateCanOpenSession("", 5f, _bench.Folder))
                    {
                        Assert.Equal((short)1500, session.ReadValues(new[] { "Motor.Speed" }).Single().Data);
                        Assert.Equal(new[] { "" }, session.WriteValues(new[] { "Motor.Speed" }, new[] { "-7" }));
                        // The write is checked in the node's object dictionary, not through the
                        // session.
                        Assert.Equal(-7, BitConverter.ToInt16(node.GetObject(0x200001), 0));
                    }
                }
                finally
                {
                    adapter.Unregister();
                }
            }
        }

        [Fact]
        public void ReportsTheErrorOfAWriteToAReadOnlyServlinkValue()
        {
            // Servlink's port is fixed (666); the device listens on a loopback address of its own.
            var device = new ServlinkDevice.ServlinkDevice(Path.Combine(Bench.OutputFolder, "Demo.sid.xml"), IPAddress.Parse("127.0.0.66"), ServlinkDevice.ServlinkDevice.DefaultPort);
            using (device)
            {
                device.Start();
                using (var network = Tasks.CreateIpNetwork())
                using (var session = network.CreateServlinkTcpSession("127.0.0.66", _bench.Folder, "", 0))
                {
                    var errors = session.WriteValues(new[] { "Engine.Speed", "Engine.SpeedSetpoint" }, new[] { "5", "2000" });

                    // Engine.Speed is refused as read-only and keeps its 1500, while the setpoint
                    // is written.
                    Assert.Equal(new[] { "Parameter is read-only.", "" }, errors);
                    Assert.Equal(new object[] { (short)1500, (short)2000 }, session.ReadValues(new[] { "Engine.Speed", "Engine.SpeedSetpoint" }).Select(v => (object)v.Data));
                }
            }
        }

        /// <summary>The stand-in Servlink device serving one of its SIDs, on a loopback address of its own (the port is fixed).</summary>
        private static ServlinkDevice.ServlinkDevice StartServlinkDevice(string sid, string address)
        {
            // The port is always the device's fixed default, so each caller passes a different
            // loopback address to keep devices from clashing.
            var device = new ServlinkDevice.ServlinkDevice(Path.Combine(Bench.OutputFolder, sid + ".sid.xml"), IPAddress.Parse(address), ServlinkDevice.ServlinkDevice.DefaultPort);
            device.Start();
            return device;
        }

        /// <summary>
        /// Runs once for each SID's save protocol; saveRequest names the device value that, set to
        /// "1", marks a save as already running.
        /// </summary>
        [Theory]
        [InlineData("NonVolatileGroup", "ToolCmdNonVolatileRequest")]
        [InlineData("LegacyNonVolatile1", "UpdateRequest")]
        [InlineData("LegacyNonVolatile2", "WRITE_OK")]
        public void SavesToNonvolatileMemoryByTheProtocolOfTheSidAndReportsABusyDevice(string protocol, string saveRequest)
        {
            string file = _bench.PathOf("pump.wset");
            using (var device = StartServlinkDevice(protocol, "127.0.0.67"))
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateServlinkTcpSession("127.0.0.67", _bench.Folder, "", 0))
            {
                // The settings file captures SpeedSetpoint before it is changed to 1800, and the
                // explicit save stores the 1800.
                session.SaveSettings(file, new[] { "Pump" }, "");
                session.WriteValues(new[] { "SpeedSetpoint" }, new[] { "1800" });
                session.SaveToNonvolatileMemory();
                Assert.Equal("1800", device.GetSavedValue("SpeedSetpoint"));

                // A settings load saves the values it wrote.
                session.LoadSettings(file, true);
                // The load restores the file's value and saves it to non-volatile memory without a
                // separate call.
                Assert.Equal("1500", device.GetSavedValue("SpeedSetpoint"));

                // A save the device is running already (started from elsewhere) refuses another.
                device.FunctionDuration = TimeSpan.FromMinutes(1);
                device.SetValue(saveRequest, "1");
                var busy = Assert.Throws<Exception>(() => session.SaveToNonvolatileMemory());
                // EndsWith is used because the message has text before the busy report.
                Assert.EndsWith("The device is currently performing a SaveValues function: 1.", busy.Message);
            }
        }

        [Fact]
        public void WritesAnArrayOfDoublesInChunksThatFitTheServlinkDeviceAndReadsItBack()
        {
            using (var device = StartServlinkDevice("NonVolatileGroup", "127.0.0.68"))
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateServlinkTcpSession("127.0.0.68", _bench.Folder, "", 0))
            {
                // Forty values from -3 to 6.75 in steps of 0.25, formatted with the invariant
                // culture: i = 0 gives -3, and i = 39 gives 9.75 - 3 = 6.75.
                var values = Enumerable.Range(0, 40).Select(i => (i * 0.25 - 3).ToString(CultureInfo.InvariantCulture)).ToArray();

                Assert.Equal(new[] { "" }, session.WriteArrays(new[] { "Table" }, new[] { values }));
                // The device saw two WriteArray requests, so the forty doubles were split into two
                // chunks.
                Assert.Equal(2, device.RequestCount("WriteArray"));
                Assert.Equal(values.Select(v => double.Parse(v, CultureInfo.InvariantCulture)), session.ReadArrays(new[] { "Table" }).Single().Data.Cast<double>());
            }
        }

        [Fact]
        public void FailsToOpenASessionWithoutTheSidOfTheDevicesApplication()
        {
            // An existing but empty folder gives "Failed to find SID", while a folder that does
            // not exist throws ArgumentException.
            var empty = Directory.CreateDirectory(_bench.PathOf("empty")).FullName;
            using (var network = Tasks.CreateIpNetwork())
            {
                var failure = Assert.Throws<Exception>(() => network.CreateXcpTcpSession("127.0.0.1", _slave.Port, empty));
                Assert.Equal("Failed to find SID: MyApp_1.0", failure.Message);
                Assert.Throws<ArgumentException>(() => network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.PathOf("missing")));
            }
        }

        [Fact]
        public void RefusesCallsOnAClosedSession()
        {
            using (var network = Tasks.CreateIpNetwork())
            {
                var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder);
                session.Close();

                // Once the session is closed, every call throws ObjectDisposedException.
                Assert.Throws<ObjectDisposedException>(() => session.ReadValues(new[] { "Motor.Speed" }));
            }
        }

        [Fact]
        public void EndsAReadWhoseQueuedWorkFailsAfterTheSessionIsClosed()
        {
            using (var network = Tasks.CreateIpNetwork())
            {
                var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder);
                // Holds the session's work queue, so the read's work still waits there when the session closes (as from the tray).
                var gate = new System.Threading.ManualResetEventSlim();
                // The posted wait blocks the session's work queue until the gate is set.
                Obtanix.DataAccess.SynchronizationContextProvider.Singleton.Context.Post(state => gate.Wait(), null);
                Value[] values = null;
                // The read runs on a background thread because it blocks until the held queue is
                // released.
                var caller = new System.Threading.Thread(() => values = session.ReadValues(new[] { "Motor.Speed" })) { IsBackground = true };
                caller.Start();
                // Spins until the caller is in a wait state, that is, blocked inside ReadValues
                // with its work queued.
                while ((caller.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0)
                    System.Threading.Thread.Sleep(1);
                session.Close();
                gate.Set();

                Assert.True(caller.Join(TimeSpan.FromSeconds(30)));
                // The read ends with null Data instead of hanging or throwing; the 30-second join
                // sets a limit on the wait.
                Assert.Null(values.Single().Data);
            }
        }

        /// <summary>Holds the session's work queue until the gate is set.</summary>
        private static System.Threading.ManualResetEventSlim HoldQueue()
        {
            var gate = new System.Threading.ManualResetEventSlim();
            Obtanix.DataAccess.SynchronizationContextProvider.Singleton.Context.Post(state => gate.Wait(), null);
            return gate;
        }

        /// <summary>Starts a script's call on a thread of its own; returns once the call waits.</summary>
        private static System.Threading.Thread StartCall(Action call)
        {
            // Background threads keep a hung call from holding the test process open.
            var caller = new System.Threading.Thread(() => call()) { IsBackground = true };
            caller.Start();
            // Like the loop in the earlier test, this returns only once the call blocks, so a
            // cancel or close that follows lands while the call is pending.
            while ((caller.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0)
                System.Threading.Thread.Sleep(1);
            return caller;
        }

        /// <summary>Cancel in the tray menu (WPF, absent on Mono).</summary>
        private static void Cancel(Session session) =>
            typeof(Session).GetMethod("CancelMenuClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(session, new object[] { null, EventArgs.Empty });

        [Fact]
        public void ACancelledReadThatCompletesDuringTheNextReadDoesNotEndIt()
        {
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                // The cancelled read's completion (for a name the device lacks) stays queued behind the second gate.
                var first = HoldQueue();
                var cancelled = StartCall(() => session.ReadValues(new[] { "Motor.Nothing" }));
                // The cancel ends the first call, but its completion cannot run until the first
                // gate opens.
                Cancel(session);
                var second = HoldQueue();
                first.Set();
                // The cancelled call returns once the first gate opens, while its queued
                // completion is still held behind the second gate.
                Assert.True(cancelled.Join(TimeSpan.FromSeconds(30)));
                Value[] values = null;
                var next = StartCall(() => values = session.ReadValues(new[] { "Motor.Speed" }));
                // The cancelled read's completion runs next, then the next read's request; its answer waits.
                var third = HoldQueue();
                second.Set();
                // Still blocked after 500 ms, so the cancelled read's late completion did not end
                // the next read.
                Assert.False(next.Join(500));
                third.Set();
                Assert.True(next.Join(TimeSpan.FromSeconds(30)));
                // After the third gate opens, the read gets its own answer, Motor.Speed's 100.
                Assert.Equal((short)100, values.Single().Data);
            }
        }

        [Fact]
        public void ACancelledSettingsComparisonGivesNoAnswer()
        {
            string file = _bench.PathOf("pump.wset");
            using (var network = Tasks.CreateIpNetwork())
            using (var session = network.CreateXcpTcpSession("127.0.0.1", _slave.Port, _bench.Folder))
            {
                session.SaveSettings(file, new[] { "Pump" }, "");
                var gate = HoldQueue();
                Exception failure = null;
                // Record.Exception captures the failure on the caller's thread so this thread can
                // assert on it after the join.
                var caller = StartCall(() => failure = Record.Exception(() => session.DeviceSettingsMatch(file, new[] { "Pump" })));
                Cancel(session);
                gate.Set();

                Assert.True(caller.Join(TimeSpan.FromSeconds(30)));
                // The null-conditional keeps the assertion reporting a missing exception as a
                // value mismatch rather than a NullReferenceException.
                Assert.Equal("User cancelled.", failure?.Message);
            }
        }

        [SkippableFact]
        public void ReadsAndWritesAServlinkDeviceOnAPortOfTheSharedSerialHost()
        {
            // Both serial tests are skipped when the machine offers no serial port name.
            Skip.If(Bench.SerialPortName == null, "The machine has no serial port name for a script to use.");
            // Port 0 lets the device listen on a free port, which is then passed to
            // SerialHostPort.
            using (var device = new ServlinkDevice.ServlinkDevice(Path.Combine(Bench.OutputFolder, "Demo.sid.xml"), IPAddress.Loopback, 0))
            {
                device.Start();
                using (Bench.SerialHostPort(device.Port, 19200))
                using (var network = Tasks.CreateSerialNetwork(Bench.SerialPortName, SerialBaudRate.Baud_19200))
                using (var session = network.CreateServlinkSession(_bench.Folder, "", 0))
                {
                    Assert.Equal("ServlinkDemo-1", session.ApplicationIdentifier);
                    Assert.Equal(new[] { "" }, session.WriteValues(new[] { "Engine.SpeedSetpoint" }, new[] { "1800" }));
                    Assert.Equal("1800", device.GetValue("Engine.SpeedSetpoint"));
                    Assert.Equal(new object[] { (short)1500 }, session.ReadValues(new[] { "Engine.Speed" }).Select(v => (object)v.Data));
                }
            }
        }

        [SkippableFact]
        public void SavesAndLoadsTheSettingsOfAServlinkDeviceOnAPortOfTheSharedSerialHost()
        {
            Skip.If(Bench.SerialPortName == null, "The machine has no serial port name for a script to use.");
            string file = _bench.PathOf("pump.wset");
            using (var device = new ServlinkDevice.ServlinkDevice(Path.Combine(Bench.OutputFolder, "NonVolatileGroup.sid.xml"), IPAddress.Loopback, 0))
            {
                device.Start();
                // The file saves 1700, and 1800 is written after the save, so the load has a
                // different value to restore.
                device.SetValue("SpeedSetpoint", "1700");
                using (Bench.SerialHostPort(device.Port, 19200))
                using (var network = Tasks.CreateSerialNetwork(Bench.SerialPortName, SerialBaudRate.Baud_19200))
                using (var session = network.CreateServlinkSession(_bench.Folder, "", 0))
                {
                    session.SaveSettings(file, new[] { "Pump" }, "");
                    session.WriteValues(new[] { "SpeedSetpoint" }, new[] { "1800" });

                    // The load writes the saved value back and saves it in the device's non-volatile memory.
                    session.LoadSettings(file, true);
                    Assert.Equal("1700", device.GetValue("SpeedSetpoint"));
                    // The value is both restored and saved to non-volatile memory by the load.
                    Assert.Equal("1700", device.GetSavedValue("SpeedSetpoint"));
                }
            }
        }
    }
}
