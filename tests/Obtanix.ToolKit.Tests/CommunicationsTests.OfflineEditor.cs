/*
 * Drives an offline settings editor end to end against an XCP slave. The SID is rewritten so Speed
 * belongs to a non-volatile group, and the device is built and mapped to a tool device name. An
 * offline editor button with one page is then opened through SettingsManagerService on the loop.
 * The editor reads the settings once its window reports ready, and edits stay in its settings file
 * until OK. OK writes them to the device and closes the editor, each stage awaited through IsBusy
 * going false.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The offline settings editor of an offline editor button, as the button opens it through the
    /// settings manager service, on an XCP stand-in device.
    /// </summary>
    public partial class CommunicationsTests
    {
        [Fact]
        public void TheOfflineEditorReadsThePagesSettingsFromTheDeviceAndWritesTheEditedValueBack()
        {
            var slave = StartXcpSlave();
            // The device starts at -1234, not the SID's initial 100, so the editor must show what
            // it read from the device.
            slave.Write(XcpSpeed, BitConverter.GetBytes((short)-1234));
            // Speed is a setting (of a non-volatile group).
            FormattedFile.Write(Path.Combine(_sidFolder, "MyApp_1.0.sid"), XcpSidXml.Replace("<CommunicationProperties XcpAddress=\"69632\" />",
                "<CommunicationProperties XcpAddress=\"69632\" /><InitialValue>100</InitialValue><NonVolatileGroupId>1</NonVolatileGroupId>"));
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), slave.Port);
            var store = new SidFileStore(null, new[] { _sidFolder });
            var deviceName = new DeviceName("toolDeviceName");
            var device = Build(network, true, builder =>
            {
                builder.RequestForSidDocument += session => builder.ContinueWithSidDocument(store.GetSidDocument(session.ApplicationId));
                // Maps the first session to the same device name the button and the numeric view
                // refer to.
                builder.RequestToSelectDevice += n => builder.ContinueWithDevice(new DeviceBinding(n.Sessions[0], new ToolDeviceToSidSpecificationsMap(deviceName, n.Sessions[0].SidDocument)));
            });
            Assert.Null(device.Failure);

            var speed = new ParameterName("Cal.Speed");
            var read = new TaskCompletionSource<bool>();
            var closed = new TaskCompletionSource<bool>();
            SettingsManagerService manager = null;
            OfflineSettingsEditorViewModel editor = null;
            _loop.Run(() =>
            {
                var button = new OfflineEditorButtonDescriptor(deviceName);
                var page = new Page("Motor");
                button.PageContainers.AddPage(page);
                page.AddChild(new NumericViewDescriptor(new LocalizedString("Speed"), new ToolParameterName(deviceName, speed), null, null));
                manager = new SettingsManagerService(Mock.Of<IUserInteraction>(), new ServiceContainer(), null);

                // The button opens one editor, which a second press brings up again.
                manager.ActivateOfflineSettingsEditor(button, device.Document, null);
                // The second call must bring back the open editor; Single below fails if a second
                // one was made.
                manager.ActivateOfflineSettingsEditor(button, device.Document, null);
                editor = manager.SettingsEditors.OfType<OfflineSettingsEditorViewModel>().Single();
                Assert.Same(page, editor.PagesViewModel.CurrentPage);
                editor.PropertyChanged += (sender, e) =>
                {
                    // The handler stays attached, so later IsBusy changes reach it again;
                    // TrySetResult lets them pass without throwing.
                    if (e.PropertyName == nameof(OfflineSettingsEditorViewModel.IsBusy) && !editor.IsBusy)
                        read.TrySetResult(true);
                };
                // The window is up: the settings are read.
                editor.IsGuiReady = true;
            });
            Wait(read.Task);

            _loop.Run(() =>
            {
                Assert.Equal("-1234", editor.SettingsFile.Parameter(speed).TextValue.AsString());
                // Nothing is edited yet, so there is nothing to apply.
                Assert.False(editor.CanApply());
                editor.SettingsFile.Parameter(speed).WriteValue(new TextValue("321"), null, null);
                // The edit changed only the editor's settings file; the device keeps -1234 until
                // OK.
                Assert.Equal(-1234, BitConverter.ToInt16(slave.Read(XcpSpeed, 2), 0));
                Assert.True(editor.CanApply());
                editor.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(OfflineSettingsEditorViewModel.IsBusy) && !editor.IsBusy)
                        closed.TrySetResult(true);
                };
                // OK writes the settings, then closes the editor.
                editor.Ok();
            });

            Assert.True(Wait(closed.Task));
            // Closing removed the editor from the manager's list.
            Assert.Empty(_loop.Run(() => manager.SettingsEditors.ToList()));
            Assert.Equal(321, BitConverter.ToInt16(slave.Read(XcpSpeed, 2), 0));
        }
    }
}
