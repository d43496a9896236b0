/*
 * Runs the settings manager as the application does, except that a mocked view factory records
 * each view model it is asked to show. User answers come from a mocked IUserInteraction set up in
 * each test. The shared synchronization context is a PumpContext that tests pump by hand, so work
 * posted to it runs on the test thread at known points. SaveNew writes a settings file into the
 * test folder, Open reads a file back through the manager on a worker task, and OpenEditor opens
 * that file in the generic editor and returns the view model shown last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Settings;
using Obtanix.Settings.Tests;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Communications;
using Obtanix.ToolKit.SaveValues;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Wizard;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Settings files as the application's settings manager opens them: the generic editor on a
    /// file made from a SID (a value edited through its control, the file saved, exported to
    /// HTML, closed), and saving values to a device's non-volatile memory.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class SettingsEditorTests : IDisposable
    {
        private readonly TestFiles _files = new TestFiles();
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();
        /// <summary>
        /// One window for every view model, so the number of times it was shown can be verified on
        /// it.
        /// </summary>
        private readonly Mock<IWindowView> _editorView = new Mock<IWindowView>();
        /// <summary>
        /// Every view model the factory was asked for, in order; OpenEditor takes the last one.
        /// </summary>
        private readonly List<object> _shownViewModels = new List<object>();
        private readonly SettingsManagerService _manager;
        /// <summary>
        /// Installed as the synchronization context in the constructor; tests call Pump or
        /// PumpUntil to run what has been posted to it.
        /// </summary>
        private readonly PumpContext _context = new PumpContext();

        public SettingsEditorTests()
        {
            // The application's view factory: a window for each view model the manager opens.
            var viewFactory = new Mock<ISettingsViewFactory>();
            viewFactory.Setup(factory => factory.GetView(It.IsAny<object>(), It.IsAny<object>()))
                .Returns<object, object>((viewModel, owner) =>
                {
                    _shownViewModels.Add(viewModel);
                    return _editorView.Object;
                });
            var services = new Mock<IServiceProvider>();
            // Only the view factory is set up as a service.
            services.Setup(provider => provider.GetService(typeof(ISettingsViewFactory))).Returns(viewFactory.Object);
            _manager = new SettingsManagerService(_userInteraction.Object, services.Object, null);
            // Set after the manager is built and reset to null in Dispose, so it does not outlive
            // the test.
            SynchronizationContextProvider.Singleton.Context = _context;
        }

        public void Dispose()
        {
            SynchronizationContextProvider.Singleton.Context = null;
            _files.Dispose();
        }

        [Fact]
        public void TheGenericEditorShowsASettingsFileByNameSpacesEditsAValueSavesAndExportsIt()
        {
            // A new settings file for the pump SID, saved first so the editor reads it from disk.
            string path = SaveNew(new SettingsFile(_files.PumpSid(1)), "pump.wset");

            var editor = OpenEditor(path);

            _editorView.Verify(view => view.Show(), Times.Once);
            Assert.Equal("Settings Editor - pump.wset", editor.EditorTitle);
            var root = editor.SettingsParametersTree.RootNode;
            Assert.Equal("Test application", root.Name);
            // The root's own settings, listed by their display names.
            Assert.Equal(new[] { "CurveY", "Limits" }, root.ControlDescriptors.Select(NameOf));
            var motor = (GenericSettingsTreeNode)Assert.Single(root.Nodes);

            // Selecting the node makes it the editor's selection and fills the panel.
            motor.IsSelected = true;

            Assert.Same(motor, editor.SelectedTreeNode);
            // Each setting gets the control of its type: bits a check box, an enumeration its list.
            Assert.Equal(new[] { "NumericView", "EnumerationView", "NumericView", "NumericView", "CheckBoxView", "CheckBoxView" },
                motor.ControlDescriptors.Select(descriptor => descriptor.GetType().Name.Replace("Descriptor", "")));
            // The six settings of Motor; with the root's two, CurveY and Limits, that gives the 8
            // the export counts.
            Assert.Equal("6 settings", editor.SettingsCount);
            var group = editor.SettingsEditorPanelViewModel.ParameterGroupViewModel;
            Assert.Equal(motor.ControlDescriptors, group.ContainerNode.Children.Cast<IControlDescriptor>());
            // Only a selection changes the panel: another name space replaces the settings shown.
            motor.IsSelected = false;
            root.IsSelected = true;
            Assert.Equal(root.ControlDescriptors, group.ContainerNode.Children.Cast<IControlDescriptor>());
            motor.IsSelected = true;
            var speed = motor.ControlDescriptors.OfType<NumericViewDescriptor>().Single(descriptor => NameOf(descriptor) == "Motor.Speed");

            // The value edited as the speed's control in the panel edits it: its view model made
            // with the panel's registry and polling group.
            using (var speedEditor = new NumericEditorViewModel(speed, group.ParameterDocumentUserRegistry, group.PollingGroupProvider, editor, _userInteraction.Object, null))
            {
                // The editor is disposed right after committing; the committed value stays in the
                // file.
                speedEditor.CommitValue("250");
            }
            Assert.True(editor.SettingsFile.HasChanged);
            Assert.True(editor.Save());
            Assert.False(editor.SettingsFile.HasChanged);
            // Read back from disk through the manager, the speed is the committed 250.
            Assert.Equal("250", Open(path).Parameter(new ParameterName("Motor.Speed")).TextValue.AsString());

            // The export dialog offers the report beside the settings file, as a table.
            string report = _files.PathOf("pump.htm");
            // The dialog's default file name must be pump.htm in the test folder; the handler then
            // runs the export and returns whether the dialog's result is true.
            _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<ExportViewModel>()))
                .Returns<ExportViewModel>(dialog => { Assert.Equal(report, dialog.FileName); dialog.Export(); return dialog.DialogResult == true; });
            Assert.True(editor.Export());
            string html = File.ReadAllText(report);
            Assert.Contains("pump.wset", html);
            // The Speed row holds its value and its unit in adjacent cells.
            Assert.Matches(@">Speed</td>\s*<td[^>]*>250</td>\s*<td>rpm<", html);
            Assert.Contains("8 Total Settings", html);
        }

        [Fact]
        public void ALogicManagerSettingIsEditedInItsDialogAndWrittenOnlyWhenConfirmed()
        {
            var sid = TestSid.Create();
            var logic = (LogicManagerDescriptor)sid.LogicManagerDescriptors[new ParameterName("Logic1")];
            var settings = new SettingsFile(sid);
            // The value added has a delay-on of 100, which is what reads back until a dialog is
            // confirmed.
            settings.AddSetting(logic, new LogicManagerValue(100, 0, LogicManagerValue.UnaryOperator.Input, LogicManagerValue.BinaryOperator.And,
                LogicManagerValue.UnaryOperator.Input, LogicManagerValue.BinaryOperator.And, LogicManagerValue.UnaryOperator.Always, "Start", "Stop", "Alarm", logic));
            var editor = OpenEditor(SaveNew(settings, "logic.wset"));
            var row = (CompositeTypeDescriptor)editor.SettingsParametersTree.RootNode.ControlDescriptors.Single(descriptor => NameOf(descriptor) == "Logic1");
            Assert.IsType<LogicManagerRowViewModel>(row.ViewModel);
            // Reads the file's current delay-on on each call, so assertions see writes made later.
            uint DelayOn() => editor.SettingsFile.GetLogicManagerParameter(logic.Name).Value.DelayOn;

            // The dialog edits a copy of the file's value: cancelled, nothing is written.
            _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<LogicManagerEditPanelViewModel>()))
                .Returns<LogicManagerEditPanelViewModel>(dialog => { dialog.EditedValue.DelayOn = 250; return false; });
            // Opens the edit dialog; the mocked dialog sets its copy to 250 and is cancelled.
            row.ViewModel.EditValue(null);
            Assert.Equal(100u, DelayOn());

            _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<LogicManagerEditPanelViewModel>()))
                .Returns<LogicManagerEditPanelViewModel>(dialog => { dialog.EditedValue.DelayOn = 250; return true; });
            // Confirmed, the edited copy is written back as 250 and the file is marked changed.
            row.ViewModel.EditValue(null);
            Assert.Equal(250u, DelayOn());
            Assert.True(editor.SettingsFile.HasChanged);
        }

        [Fact]
        public void ClosingAnEditorAsksToSaveItsChangesAndSavingAReadOnlyFileIsRefused()
        {
            string path = SaveNew(new SettingsFile(_files.PumpSid(1)), "pump.wset");
            var editor = OpenEditor(path);
            // Changing the notes marks the file changed, so closing asks whether to save.
            editor.NotesText = "checked on the bench";
            Assert.True(editor.SettingsFile.HasChanged);

            // Cancel keeps the editor open: Close returns false and the manager still lists it.
            _userInteraction.Setup(ui => ui.AskUserYesNoCancel(It.IsAny<string>(), It.IsAny<string>())).Returns(UserSelection.Cancel);
            Assert.False(editor.Close());
            Assert.Contains(editor, _manager.SettingsEditors);

            // The user answers Yes, but the file is read-only, so the save is refused with a
            // warning and the editor stays open.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            _userInteraction.Setup(ui => ui.AskUserYesNoCancel(It.IsAny<string>(), It.IsAny<string>())).Returns(UserSelection.Yes);
            Assert.False(editor.Close());
            _userInteraction.Verify(ui => ui.WarnUser(It.IsAny<string>(), It.Is<string>(text => text.Contains("marked Read-only"))));
            Assert.Contains(editor, _manager.SettingsEditors);

            File.SetAttributes(path, FileAttributes.Normal);
            // Still answered Yes, the save now succeeds, the editor closes and the manager drops
            // it.
            Assert.True(editor.Close());
            Assert.Empty(_manager.SettingsEditors);
            Assert.Equal("checked on the bench", Open(path).Notes);
        }

        [Fact]
        public void AFileThatIsNoSettingsFileIsNotOpened()
        {
            var sid = _files.PumpSid(1);
            // PumpSid wrote exactly one SID file into the test folder; Single throws otherwise.
            string sidPath = Directory.GetFiles(_files.Folder, "*.sid").Single();

            // Opening returns null both for a file of another type and for a missing file, and
            // each failure is shown as an error.
            Assert.Null(Task.Run(() => _manager.OpenSettingsFileAsync(_userInteraction.Object, sidPath)).GetAwaiter().GetResult());
            Assert.Null(Task.Run(() => _manager.OpenSettingsFileAsync(_userInteraction.Object, _files.PathOf("missing.wset"))).GetAwaiter().GetResult());

            _userInteraction.Verify(ui => ui.DisplayError(It.IsAny<string>(), It.Is<string>(text => text.Contains("Unsupported file type."))));
            _userInteraction.Verify(ui => ui.DisplayError(It.IsAny<string>(), It.Is<string>(text => text.StartsWith("Unable to open the settings file 'missing.wset'"))));
            // The wait indicator is stopped once for each failed attempt.
            _userInteraction.Verify(ui => ui.StopWaiting(), Times.Exactly(2));
        }

        [Fact]
        public void SaveValuesReportsALostLink()
        {
            var session = new TestSession(new TestDevice(), TestSid.Create());
            session.Connect();
            var document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(new DeviceName("Engine"), session.SidDocument), session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            // The link drops after the document exists and before Save Values starts.
            session.Drop();

            // Built on a lost link, the status is finished at once and nothing is saved.
            var lost = new SaveValuesStatusViewModel(document, _userInteraction.Object);

            Assert.Equal(SaveValuesStatusViewModel.SaveValuesState.Finished, lost.State);
            // The message is the connection-lost text followed by the reason.
            Assert.Equal(SaveValuesStatusViewModel.ConnectionLostMessage + "The device is not connected.", lost.DisplayMessage);
            Assert.Equal(0, session.SaveCount);
        }

        [Fact]
        public void TheValuesOfADeviceBoundAsItConnectsToTheOnlyDeviceOfTheViewAreSaved()
        {
            // Joined as the main window joins them: the device that connects is bound to the
            // tool's device of the view shown, and Save Values saves the values of bound devices.
            var session = new TestSession(new TestDevice(), TestSid.Create());
            var document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(new DeviceName("Engine"), session.SidDocument), session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            var documents = new Mock<IParameterDocumentBuilder>();
            // The cache gets this document for the session with a null map.
            documents.Setup(builder => builder.CreateParameterDocument(session, null)).Returns(document);
            var device = new Device(session, new ParameterDocumentCache(documents.Object));
            session.Connect();
            var network = new Mock<INetwork>();
            // The network lists the one session and maps it to the device.
            network.Setup(n => n.Sessions).Returns(new ISession[] { session });
            network.Setup(n => n.GetDevice(session)).Returns(device);
            // The status dialog continues the save and pumps the context so the posted save work
            // runs. It counts as confirmed only once the state is Finished.
            _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<SaveValuesStatusViewModel>())).Returns<SaveValuesStatusViewModel>(status =>
            {
                status.ContinueWithEnableSaveValues();
                _context.Pump();
                return status.State == SaveValuesStatusViewModel.SaveValuesState.Finished;
            });

            using (var tool = new ToolDocument(session.SidDocument))
            {
                var bindings = new BindingCache();
                // Bindings the cache creates are added back into it.
                bindings.BindingCreated += bindings.Add;
                using (var saveValues = new SaveValuesViewModel(network.Object, bindings, _userInteraction.Object))
                {
                    // No device is bound yet, so there is nothing to save.
                    Assert.False(saveValues.CanSaveValues());
                    bindings.OnlineView = tool.CurrentOnlineView;
                    // With the view set, restoring binds the connected session to the view's only
                    // device.
                    bindings.RestoreBindings(new[] { device.Session });
                    Assert.True(saveValues.CanSaveValues());

                    saveValues.SaveValues();
                }
            }

            Assert.Equal(1, session.SaveCount);
        }

        [Fact]
        public void SaveValuesIsRefusedForAnXcpDeviceThatCannotSaveValues()
        {
            // The builder connects to this slave through the port the slave reports after
            // starting.
            using (var slave = new XcpSlave.XcpSlave(0))
            {
                slave.Start();
                var services = new NetworkServices();
                // Creates every network, with NetworkServices keeping their properties in memory.
                var networks = NetworkCollection.CreateNetworks(null, services);
                try
                {
                    var network = networks["TCP/IP"];
                    var properties = (NetworkProperties)network.Properties;
                    properties.SelectedProtocol = properties.Protocols.Single(p => p is Obtanix.Xcp.Tcp.ApplicationProtocolFactory);
                    // The device to connect to is the slave on the loopback address.
                    properties.LastConnectedDeviceIdsForSelectedProtocol = new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", slave.Port) };
                    string sidPath = _files.PathOf("MyApp_1.0.sid");
                    FormattedFile.Write(sidPath, XcpSidXml);
                    ISession session = null;
                    string failure = null;
                    // Success stores the session and failure stores its message; PumpUntil waits
                    // for either.
                    var builder = new DeviceBuilder(network, true, (n, s, d) => session = s, f => failure = f, services);
                    builder.RequestForSidDocument += s => builder.ContinueWithSidDocument(new SidDocument(sidPath));
                    // The first session found is bound to a tool device named Pump.
                    builder.RequestToSelectDevice += n => builder.ContinueWithDevice(
                        new DeviceBinding(n.Sessions[0], new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump"), n.Sessions[0].SidDocument)));
                    builder.Build();
                    // Pumps the context until the device is built or fails, up to the 30000 limit;
                    // false fails the test with the message.
                    Assert.True(_context.PumpUntil(() => session != null || failure != null, 30000), "The XCP device was not built.");
                    Assert.Null(failure);
                    var bindings = new BindingCache();
                    bindings.Add(new DeviceBinding(session, new ToolDeviceToSidSpecificationsMap(new DeviceName("Pump"), session.SidDocument)));

                    using (var saveValues = new SaveValuesViewModel(network, bindings, _userInteraction.Object))
                    {
                        // This device cannot save values, so the command is disabled.
                        Assert.False(saveValues.CanSaveValues());

                        // Run anyway, the request is refused with a message and no status dialog
                        // opens.
                        saveValues.SaveValues();
                    }

                    _userInteraction.Verify(ui => ui.InformUser("Unable to execute the Save Values request.", It.IsAny<string>()), Times.Once);
                    _userInteraction.Verify(ui => ui.ShowDialog(It.IsAny<object>()), Times.Never);
                    builder.Dispose();
                }
                finally
                {
                    // Networks are disposed even when an assertion fails. The context is pumped
                    // afterwards so work posted during disposal runs before Dispose resets it.
                    foreach (var network in networks)
                    {
                        network.Dispose();
                    }
                    _context.Pump();
                }
            }
        }

        /// <summary>
        /// One name space, Cal, holding a single 16-bit signed read-write integer, Speed, which
        /// carries an XCP address.
        /// </summary>
        private const string XcpSidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""MyApp Version-1"" Identifier=""MyApp_1.0"">
  <Namespace Name=""Cal"">
    <DataItem Name=""Speed"" Access=""ReadWrite""><Integer Size=""16"" IsSigned=""true"" /><CommunicationProperties XcpAddress=""69632"" /></DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        /// <summary>
        /// The display name of the parameter a control is bound to; throws for a control that has
        /// no parameter.
        /// </summary>
        private static string NameOf(IControlDescriptor descriptor) => ((IParameterAssociate)descriptor).ParameterName.DisplayName;

        private string SaveNew(SettingsFile settings, string fileName)
        {
            settings.FilePath = _files.PathOf(fileName);
            string failure = null;
            // Any failure reaches the callback and makes the test fail.
            settings.Save(null, f => failure = f);
            Assert.Null(failure);
            return settings.FilePath;
        }

        private SettingsFile Open(string path)
        {
            // Opens through the manager on a worker task and blocks for the result, which is null
            // when the file cannot be opened.
            return Task.Run(() => _manager.OpenSettingsFileAsync(_userInteraction.Object, path)).GetAwaiter().GetResult();
        }

        /// <summary>The file opened in the generic editor as the application opens it.</summary>
        private GenericSettingsEditorViewModel OpenEditor(string path)
        {
            var settingsFile = Open(path);
            // The view factory records the editor's view model, so the last one shown is the
            // editor just opened.
            _manager.OpenGenericEditor(settingsFile, SettingsEditorTitleFactory.CreatedFromFile(settingsFile));
            return (GenericSettingsEditorViewModel)_shownViewModels.Last();
        }

        /// <summary>The application's services that the networks ask for: where network properties are kept.</summary>
        private sealed class NetworkServices : MemoryPropertiesStore, IServiceProvider
        {
            /// <summary>
            /// Answers only INetworkPropertiesStore, with itself, so network properties stay in
            /// this memory store; any other service is null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(INetworkPropertiesStore) ? this : null;
        }
    }
}
