/*
 * Tests the Tasks entry points that work from files, plus programming XCP and Servlink devices
 * through a network. It covers offline settings created from a SID folder, saved and reopened, and
 * array values that do not depend on the culture. It also covers building a SID from a compressed
 * project and a gcc-built object file, programming behind a security login, the trace log, and the
 * assembly resolver. Tests write their inputs into the bench folder first, then read results back
 * from files or from the device. Where a test changes process-wide state such as the thread
 * culture, trace listeners or the resolver, it restores that state in finally.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Diagnostics;
using Xunit;
using static Obtanix.Tests.SRecordWriter;

namespace Obtanix.Automation.Tests
{
    /// <summary>The jobs of Tasks without a session: offline settings, SID building, firmware, trace log, assembly resolver.</summary>
    public sealed class TasksTests : IDisposable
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
        public void CreatesAndEditsASettingsFileOfflineFromASid()
        {
            // The returned path is passed to IsSettingsBasedOnSID and OpenSettings after saving.
            string sid = _bench.WriteSid("MyApp_1.0.sid", Bench.XcpSidXml);
            string file = _bench.PathOf("offline.wset");
            using (var settings = Tasks.CreateSettings("MyApp Version-1", _bench.Folder))
            {
                // New settings start at 100 for Motor.Speed, returned as a boxed short, so Equal
                // needs the short cast.
                Assert.Equal((short)100, settings.GetValue("Motor.Speed"));
                Assert.False(settings.SettingExists("Motor.Hours"));
                settings.SetValue("Motor.Speed", (short)250);
                settings.Set1DArrayValues("CurveX", new short[] { 5, 6, 7 });
                // 70000 lies outside the short range of Motor.Speed, so SetValue throws a plain
                // Exception. The 250 set before is kept, as the read-back shows.
                var refused = Assert.Throws<Exception>(() => settings.SetValue("Motor.Speed", 70000));
                Assert.Equal("Value 70000 is not valid for setting Motor.Speed.", refused.Message);
                settings.SaveToFile(file);
            }

            // The saved file is recognised as made from this SID.
            Assert.True(Tasks.IsSettingsBasedOnSID(file, sid));
            using (var settings = Tasks.OpenSettings(file, sid))
            {
                Assert.Equal(250, settings.GetValue<short>("Motor.Speed"));
                Assert.Equal(new short[] { 5, 6, 7 }, settings.Get1DArrayValues<short>("CurveX"));
                // CurveY was never set, so its lookup table outputs are the ones the new settings
                // started with.
                Assert.Equal(new[] { 1, 2, 3 }, settings.GetLookupTableValue("CurveY").GetOutputArray<int>());
            }
            // No SID in the folder has this specification, so creation fails with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Tasks.CreateSettings("Other Version-1", _bench.Folder));
        }

        [Fact]
        public void WritesFractionalArraySettingsWhateverTheCulture()
        {
            _bench.WriteSid("MyApp_1.0.sid", Bench.XcpSidXml);
            // The culture belongs to the thread the test runs on, so it is saved here and restored
            // in finally.
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator, which would upset values
            // passed through culture-formatted text.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var settings = Tasks.CreateSettings("MyApp Version-1", _bench.Folder))
                {
                    // Doubles are given for a float array. 0.5, 1.25 and 2.0 are exact in float,
                    // so the check needs no tolerance.
                    settings.Set1DArrayValues("Ratio", new[] { 0.5, 1.25, 2.0 });
                    Assert.Equal(new[] { 0.5f, 1.25f, 2f }, settings.Get1DArrayValues<float>("Ratio"));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BuildsASidFromASidProjectAndAnObjectFile()
        {
            // A SID project as SID Builder saves it (gzip'd XML in a formatted stream).
            string project = _bench.WriteSid("Pump.wsid_prj", @"<?xml version=""1.0""?>
<ServiceInterfaceDefinitionSpecification xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:noNamespaceSchemaLocation=""SidSpec17.xsd""
    Identifier=""PumpApp_1.0"" ApplicationDescription=""Pump controller"" Version=""1"">
  <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""32"" IsSigned=""true"" /></DataItem>
  <DataItem Name=""Gain"" Access=""ReadWrite""><Float Precision=""Single"" /></DataItem>
</ServiceInterfaceDefinitionSpecification>", Utility.FormattedStream.FormatTypes.Compress);
            // With no defines, the object file holds ApplicationId, Speed and Gain, matching the
            // project.
            string objectFile = Compile("pump.elf", "");

            // No messages means the project needed no changes for this object file.
            Assert.Empty(Tasks.BuildSid(project, objectFile, false));
            // The SID is written to the bench folder under the project's Identifier.
            using (var sid = new SidDocument(_bench.PathOf("PumpApp_1.0.sid")))
            {
                Assert.Equal("Pump Version-1", sid.Specification);
                // The names are sorted, so the check does not rest on the SID's key order.
                Assert.Equal(new[] { "Gain", "Speed" }, sid.ParameterDescriptors.Keys.Cast<ParameterName>().Select(n => n.DisplayName).OrderBy(n => n));
            }

            // An object file that changes the project is refused unless the changes may be saved.
            string changed = Compile("changed.elf", "-DCHANGED");
            // With CHANGED defined, #ifndef leaves Gain out of the object file. The project would
            // then lose an item, so the build is refused.
            var refused = Assert.Throws<Exception>(() => Tasks.BuildSid(project, changed, false));
            Assert.EndsWith("need to be reviewed and saved before a SID is built.  Open and save the project manually.", refused.Message);
            // When the changes may be saved, the build goes ahead and reports the one removed
            // item.
            Assert.Equal(new[] { "Item: Gain was not found in the object file and was removed." }, Tasks.BuildSid(project, changed, true));
        }

        [Fact]
        public void ProgramsAnXcpDeviceAfterTheProgrammingLogin()
        {
            // Programming is a protected resource, so the session must log in with seed and key
            // before writing.
            var slave = new XcpSlave.XcpSlave(0) { ProtectedResources = XcpSlave.XcpSlave.Pgm };
            using (slave)
            {
                slave.Start();
                // The image starts with the null-terminated text that the slave reports as its
                // identification. After it come 600 bytes of i * 7 wrapped to a byte, so 610 bytes
                // in all.
                var image = Encoding.ASCII.GetBytes("MyApp_2.0\0").Concat(Enumerable.Range(0, 600).Select(i => (byte)(i * 7))).ToArray();
                string application = _bench.PathOf("MyApp_2.0.scp");
                // The image is written to the slave's base address as S-records in an .scp file.
                File.WriteAllLines(application, SRecords("MyApp", slave.BaseAddress, image));
                var progress = new ProgressAdapter();
                int written = 0;
                // Keeps the last count reported, which must reach the image length.
                progress.ProgressUpdated += (message, count, total) => written = count;

                using (var network = Tasks.CreateIpNetwork())
                {
                    // Without a seed-and-key library path, programming stops at the login with
                    // this message.
                    var refused = Assert.Throws<Exception>(() => network.ProgramDeviceXcp(application, "127.0.0.1", slave.Port, progress, null));
                    Assert.Equal("Unable to continue programming because the path to the security dll was not assigned", refused.Message);

                    network.ProgramDeviceXcp(application, "127.0.0.1", slave.Port, progress, Path.Combine(Bench.OutputFolder, "libxcpseedkey.so"));
                }

                Assert.Equal("MyApp_2.0", slave.Identification);
                Assert.Equal(image, slave.Read(slave.BaseAddress, image.Length));
                // The last progress count equals the 610 bytes written.
                Assert.Equal(image.Length, written);
            }
        }

        [SkippableFact]
        public void ProgramsAServlinkDeviceOnASerialPortWithTheKeyOfItsSeed()
        {
            // Skipped rather than failed on machines with no serial port name set.
            Skip.If(Bench.SerialPortName == null, "The machine has no serial port name for a script to use.");
            var image = Encoding.ASCII.GetBytes("ServlinkDemo-2\0").Concat(Enumerable.Range(0, 600).Select(i => (byte)(i * 7))).ToArray();
            string application = _bench.PathOf("ServlinkDemo-2.scp");
            // The image goes to the device's application address in the same S-record form.
            File.WriteAllLines(application, SRecords("ServlinkDemo", ServlinkDevice.ServlinkDevice.ApplicationAddress, image));
            var progress = new ProgressAdapter();
            int written = 0;
            progress.ProgressUpdated += (message, count, total) => written = count;

            // The device is built from the Demo SID in the output folder. Port 0 lets the
            // operating system pick its port, read back as device.Port.
            using (var device = new ServlinkDevice.ServlinkDevice(Path.Combine(Bench.OutputFolder, "Demo.sid.xml"), IPAddress.Loopback, 0))
            {
                device.Start();
                // The serial host is held only while the two networks below use the serial port.
                using (Bench.SerialHostPort(device.Port, 38400))
                {
                    using (var network = Tasks.CreateSerialNetwork(Bench.SerialPortName, SerialBaudRate.AutoDetection))
                    {
                        // A fixed key given for any seed is rejected, and the device keeps its
                        // earlier application.
                        var refused = Assert.Throws<Exception>(() => network.ProgramDeviceServlink(application, new KeyProvider(seed => "00000000"), progress));
                        Assert.Equal("Programming login failed: The key was not accepted.", refused.Message);
                        Assert.Equal("ServlinkDemo-1", device.ApplicationId);
                    }
                    // A fresh network is used for the second attempt, after the failed login of
                    // the first.
                    using (var network = Tasks.CreateSerialNetwork(Bench.SerialPortName, SerialBaudRate.AutoDetection))
                    {
                        // The seed reaches the provider as an object and is cast to the byte array
                        // that KeyFor takes.
                        network.ProgramDeviceServlink(application, new KeyProvider(seed => ServlinkDevice.ServlinkDevice.KeyFor((byte[])seed)), progress);
                    }
                }

                Assert.Equal("ServlinkDemo-2", device.ApplicationId);
                Assert.Equal(image, device.ReadApplication(ServlinkDevice.ServlinkDevice.ApplicationAddress, image.Length));
                Assert.Equal(image.Length, written);
            }
        }

        /// <summary>
        /// Turns a delegate into the provider that Servlink programming asks for a key, passing the
        /// seed through as it arrives.
        /// </summary>
        private sealed class KeyProvider : Obtanix.DataAccess.ISecurityPasswordProvider
        {
            private readonly Func<object, string> _key;

            public KeyProvider(Func<object, string> key)
            {
                _key = key;
            }

            public string GetLogInCredentials(object seed) => _key(seed);
        }

        [Fact]
        public void WritesTheTraceToALogThatNoOtherLogHolds()
        {
            string log = _bench.PathOf("trace.log");
            try
            {
                // Attaches a logger that writes trace output to the file.
                Tasks.StartTraceLog(log);
                // The category becomes the prefix the final assert looks for.
                Trace.WriteLine("Script started", "Automation");

                // A second start on the same file is refused while the first logger holds it.
                var refused = Assert.Throws<Exception>(() => Tasks.StartTraceLog(log));
                Assert.StartsWith("The trace log is already in use", refused.Message);
            }
            finally
            {
                // ToList copies the listeners so they can be removed inside the loop. Disposing
                // each one closes the file before it is read below.
                foreach (var logger in Trace.Listeners.OfType<DiagnosticLogger>().ToList())
                {
                    Trace.Listeners.Remove(logger);
                    logger.Dispose();
                }
            }
            // Read after finally, once the logger has released the file.
            Assert.EndsWith("Automation: Script started", File.ReadAllText(log).TrimEnd());
        }

        [Fact]
        public void ResolvesAssembliesFromTheAutomationFolder()
        {
            string folder = Directory.CreateDirectory(_bench.PathOf("automation")).FullName;
            // A unique name ensures no assembly of that name is already loaded or findable
            // elsewhere.
            var name = new AssemblyName("AutomationPlugin" + Guid.NewGuid().ToString("N"));
            // Save access lets the empty assembly be written into the automation folder.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(name.Name, name.Name + ".dll");
            builder.Save(name.Name + ".dll");

            // A folder that does not exist is refused at once.
            Assert.Throws<DirectoryNotFoundException>(() => AssemblyResolver.EnableAssemblyResolve(_bench.PathOf("missing")));
            // Before the resolver is enabled, the assembly cannot be found.
            Assert.Throws<FileNotFoundException>(() => Assembly.Load(name.Name));
            AssemblyResolver.EnableAssemblyResolve(folder);
            try
            {
                // With the resolver on, the load comes from the automation folder.
                Assert.Equal(Path.Combine(folder, name.Name + ".dll"), Assembly.Load(name.Name).Location);
            }
            finally
            {
                // Disabled in finally so the resolver does not affect other tests in the process.
                AssemblyResolver.DisableAssemblyResolve();
            }
        }

        /// <summary>
        /// Compiles a small C file with debug info into an object file, passing defines straight to
        /// gcc.
        /// </summary>
        private string Compile(string name, string defines)
        {
            string source = _bench.PathOf("pump.c");
            // The same source is rewritten on each call. Only the CHANGED define varies what gets
            // compiled, by leaving Gain out.
            File.WriteAllText(source, "char ApplicationId[16] = \"PumpApp_1.0\";\nint Speed = 1500;\n#ifndef CHANGED\nfloat Gain = 2.5f;\n#endif\n");
            string output = _bench.PathOf(name);
            // Only stderr is redirected. It is read to the end before WaitForExit so a full pipe
            // cannot stall gcc.
            var gcc = Process.Start(new ProcessStartInfo("gcc", "-g -c " + defines + " \"" + source + "\" -o \"" + output + "\"") { UseShellExecute = false, RedirectStandardError = true });
            string errors = gcc.StandardError.ReadToEnd();
            gcc.WaitForExit();
            // A failed compile fails the test with gcc's errors as the message.
            Assert.True(gcc.ExitCode == 0, errors);
            return output;
        }
    }
}
