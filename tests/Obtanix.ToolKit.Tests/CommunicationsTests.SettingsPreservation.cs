/*
 * Loads a second application onto an XCP slave while keeping its settings. Speed is a non-volatile
 * setting in both SIDs, and the procedure is told to preserve settings, so it saves them before
 * loading. The second network-and-session request is answered with a freshly built device, and the
 * saved value must be written back after the new application sets Speed to 0. The test ends on the
 * finished outcome, one saved setting, the new identification, Speed back at -1234 and one
 * settings file kept for the old application.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tests;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Wizard;
using Xunit;
using static Obtanix.Tests.SRecordWriter;

namespace Obtanix.ToolKit.Tests
{
    public partial class CommunicationsTests
    {
        [Fact]
        public void PreservesTheDeviceSettingsAcrossAnApplicationLoad()
        {
            var slave = StartXcpSlave();
            slave.Write(XcpSpeed, BitConverter.GetBytes((short)-1234));
            // Speed is a setting (of a non-volatile group) in both applications.
            var settingsSidXml = XcpSidXml.Replace("<CommunicationProperties XcpAddress=\"69632\" />", "<CommunicationProperties XcpAddress=\"69632\" /><InitialValue>100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId>");
            FormattedFile.Write(Path.Combine(_sidFolder, "MyApp_1.0.sid"), settingsSidXml);
            // The second SID differs only in its identifier, so both define the same Speed
            // setting.
            FormattedFile.Write(Path.Combine(_sidFolder, "MyApp_2.0.sid"), settingsSidXml.Replace("MyApp_1.0", "MyApp_2.0"));
            // The image begins with the new application's identifier and a zero terminator, padded
            // with 200 zero bytes.
            var image = Encoding.ASCII.GetBytes("MyApp_2.0\0").Concat(new byte[200]).ToArray();
            string applicationPath = Path.Combine(_sidFolder, "MyApp_2.0.scp");
            File.WriteAllLines(applicationPath, SRecords("MyApp", slave.BaseAddress, image));
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), slave.Port);
            var store = new SidFileStore(null, new[] { _sidFolder });
            var device = Build(network, true, builder =>
            {
                builder.RequestForSidDocument += session => builder.ContinueWithSidDocument(store.GetSidDocument(session.ApplicationId));
                builder.RequestToSelectDevice += n => builder.ContinueWithDevice(new DeviceBinding(n.Sessions[0], null));
            });
            Assert.Null(device.Failure);

            var read = new TaskCompletionSource<long>();
            var outcome = new TaskCompletionSource<string>();
            FirmwareUpdateProcedure procedure = null;
            _loop.Run(() =>
            {
                procedure = new FirmwareUpdateProcedure(_sidFolder, () => outcome.TrySetResult("finished"),
                    failure => outcome.TrySetResult("failed: " + failure), () => outcome.TrySetResult("cancelled"), () => false);
                procedure.RequestForSettingsPreserve += procedure.ContinueLoadWithSettingsPreserve;
                var asked = 0;
                procedure.RequestForNetworkAndSession += () =>
                {
                    // asked++ == 0 holds on the first request only, so the load starts on the
                    // device already built.
                    if (asked++ == 0)
                    {
                        procedure.ContinueLoadWithNetworkAndSession(device.Network, device.Session);
                        return;
                    }
                    // The device runs the new application: connected again, as the wizard's device selection does.
                    Task.Run(() =>
                    {
                        var restarted = Build(network, true, builder =>
                        {
                            builder.RequestForSidDocument += session => builder.ContinueWithSidDocument(store.GetSidDocument(session.ApplicationId));
                            builder.RequestToSelectDevice += n => builder.ContinueWithDevice(new DeviceBinding(n.Sessions[0], null));
                        });
                        _loop.Run(() => procedure.ContinueLoadWithNetworkAndSession(restarted.Network, restarted.Session));
                    });
                };
                // Completes with the count of settings saved: 1, for Speed.
                procedure.SaveSettingsStarted += count => read.TrySetResult(count);
                // The new application starts with its own value: the load must put the saved one back.
                procedure.FirmwareLoadingStarted += () => slave.Write(XcpSpeed, BitConverter.GetBytes((short)0));
                procedure.RequestForSidDocument += session => procedure.ContinueWithSidDocument(store.GetSidDocument(session.ApplicationId));
                procedure.Start(applicationPath);
            });
            // Disposed at the end of the test along with the other cleanups.
            _cleanUp.Add(procedure);

            Assert.Equal("finished", Wait(outcome.Task));
            Assert.Equal(1L, Wait(read.Task));
            Assert.Equal("MyApp_2.0", slave.Identification);
            Assert.Equal(-1234, BitConverter.ToInt16(slave.Read(XcpSpeed, 2), 0));
            // The settings were kept in the settings directory on the way.
            Assert.Single(Directory.GetFiles(_sidFolder, "MyApp_1.0 *.wset"));
        }
    }
}
