/*
 * Runs the view models behind the settings comparison, settings association, tool validation and
 * CAN connection windows without their views, calling the methods their handlers call. Settings
 * files are made from the pump SID versions that TestFiles supplies and are saved under its
 * folder, which Dispose removes. The class joins the user-folder collection, so xUnit runs it one
 * test at a time alongside the other classes that share WpfApplicationProperties.Singleton and the
 * networks it stores.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LoopbackCan;
using Moq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.Settings.Tests;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Telemetry;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.ToolValidation;
using Obtanix.ToolKitWpf;
using Obtanix.ToolKitWpf.Settings;
using Obtanix.ToolKitWpf.ToolDesigner.ViewModels;
using Xunit;
using ToolKitApplication = Obtanix.ToolKitWpf.ToolKitApplication;

namespace ToolKit.Tests
{
    /// <summary>
    /// What the settings windows, the design tools and the connection panel do behind their
    /// views (which need PresentationFramework), run as their handlers run it.
    /// </summary>
    [Collection(UserFolderCollection.Name)]
    public class PanelsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder of files.
        /// </summary>
        private readonly TestFiles _files = new TestFiles();
        /// <summary>
        /// A loose mock: any call that is not set up returns its default, so a prompt answers false
        /// unless a test sets it up.
        /// </summary>
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();

        public void Dispose()
        {
            _files.Dispose();
        }

        /// <summary>
        /// Points the settings at a file in the test folder and saves them, then returns that path
        /// so a test can reopen it.
        /// </summary>
        private string Saved(SettingsFile settings, string fileName)
        {
            settings.FilePath = _files.PathOf(fileName);
            string failure = null;
            // The error callback stores any message, so the next line fails the test with it.
            settings.Save(null, error => failure = error);
            Assert.Null(failure);
            return settings.FilePath;
        }

        /// <summary>
        /// Makes settings for the given pump SID version with Motor.Speed set to the given text, so
        /// the tests vary only the version and the speed.
        /// </summary>
        private string PumpSettings(int version, string fileName, string speed)
        {
            var settings = new SettingsFile(_files.PumpSid(version));
            settings.Parameter(new ParameterName("Motor.Speed")).WriteValue(new TextValue(speed), null, null);
            return Saved(settings, fileName);
        }

        [Fact]
        public async Task TwoSettingsFilesAreComparedByValueAndByTheSettingsOnlyOneOfThemHolds()
        {
            var manager = new SettingsManagerService(_userInteraction.Object, new ServiceContainer(), null);

            // As the comparison window's Compare: both files opened through the settings manager.
            var file1 = await manager.OpenSettingsFileAsync(_userInteraction.Object, PumpSettings(1, "pump1.wset", "250"));
            var file2 = await manager.OpenSettingsFileAsync(_userInteraction.Object, PumpSettings(2, "pump2.wset", "100"));
            // Both versions hold Motor.Speed, so it becomes a value difference, 250 against 100.
            // Motor.Gain and Motor.Ramp each exist in one version only and become name
            // differences.
            var difference = manager.BuildSettingsDifferences(file1, file2);
            // Built straight from the difference, unlike the association panel's in the next test,
            // and SupportsMapping is false here.
            var names = new NameDifferencesPanelViewModel(difference, file1, file2, new ServiceContainer(), _userInteraction.Object);

            // Exactly one value difference is expected, with file1's value first.
            var speed = Assert.Single(difference.ValueDifferences);
            Assert.Equal(new[] { "Motor.Speed", "250", "100" }, new[] { speed.Name, speed.Value1, speed.Value2 });
            // The row view model shows Value1 as the same text, 250.
            Assert.Equal("250", new ValueDifferenceViewModel(speed, null).Value1);
            // The gain of the first version and the ramp of the second are each in one file only.
            Assert.Equal(new[] { "Motor.Gain", "Motor.Ramp" },
                names.UnresolvedSourceSettings.Concat(names.UnresolvedTargetSettings).Select(name => name.Name.ToString()).OrderBy(name => name));
            Assert.False(names.SupportsMapping);

            // Its Export writes the report.
            string report = _files.PathOf("differences.htm");
            // The decimal precision is passed as text.
            difference.Export(report, WpfApplicationProperties.Singleton.DecimalPrecision.ToString());
            // Newlines are replaced because the regex dot does not match them, and Speed and 250
            // may fall on separate lines of the HTML.
            Assert.Matches(@"Speed.*250", File.ReadAllText(report).Replace("\n", " "));
        }

        [Fact]
        public async Task ASettingsFileAssociatedWithAnotherSidKeepsItsValuesAndOffersItsUnmatchedSettings()
        {
            // The version-1 settings are read back from disk before they are converted.
            var original = new SettingsFile(PumpSettings(1, "pump1.wset", "250"));
            await original.ReadAsync(null);
            var target = _files.PumpSid(2);
            ConversionResult converted = null;
            string failure = null;

            // As the association panel's Associate, where no conversion library is installed.
            var messages = new SettingsConversionMessagesViewModel(true);
            // Converts the version-1 settings to the version-2 SID. The result and any error come
            // back through the two callbacks and are kept in locals for the asserts after the
            // using block.
            using (var procedure = new ConvertSettingsProcedure(original, ToolKitApplication.SettingsConversionDirectory, Mock.Of<ISettingsEditor>(), target,
                result => converted = result, error => failure = error, messages, null))
            {
                // The procedure is disposed after Convert, and its outcome stays in converted and
                // failure.
                await procedure.Convert();
                Assert.False(procedure.UsedConversionLibrary);
            }
            Assert.Null(failure);
            // Motor.Gain and Motor.Ramp are not in both versions, so the conversion leaves
            // reference settings unmatched.
            Assert.True(converted.SettingsFileDifference.HasUnmatchedReferenceSettings);
            // The settings left unmatched are resolved in the name differences of the panel.
            using (var resolution = new SettingsResolutionViewModel(converted, target, new ServiceContainer(), _userInteraction.Object))
            {
                // The resolution view model makes its own name differences panel, and this one
                // supports mapping.
                var names = resolution.NameDifferencesPanelViewModel;
                Assert.True(names.SupportsMapping);
                Assert.Contains("Motor.Ramp", names.UnresolvedSourceSettings.Concat(names.UnresolvedTargetSettings).Select(name => name.Name.ToString()));
            }

            // Saved as its SaveSettings saves it.
            converted.CompleteConversion();
            // CompleteConversion runs before the save, so the file that is written holds the
            // completed conversion.
            var path = Saved(converted.SettingsFile, "pump2.wset");
            // The saved file is read afresh, so the asserts check what was written rather than the
            // object in memory.
            var saved = new SettingsFile(path);
            await saved.ReadAsync(null);
            // The specification now names version 2, while Motor.Speed keeps the 250 it had in the
            // version-1 file.
            Assert.Equal("Pump Version-2", saved.SidSpecification);
            Assert.Equal("250", saved.Parameter(new ParameterName("Motor.Speed")).TextValue.AsString());
        }

        [Fact]
        public void TheValidationPanelListsTheFindingsOfItsRulesAndExportsThem()
        {
            // The tool is named Pump, and this name must appear in the telemetry call and in the
            // export header.
            using (var tool = new ToolDocument(_files.PumpSid(1)) { ToolName = new LocalizedString("Pump") })
            {
                // A new page at the front of the current online view holds the one control the
                // rules judge.
                var page = tool.CurrentOnlineView.Pages.InsertNewPageAt(0);
                var speed = new ToolParameterName(tool.CurrentOnlineView.GetDeviceName(string.Empty), new ParameterName("Motor.Speed"));
                // An X of -20 is off the page, which InvalidLocationToolValidationRule reports;
                // the exported text quotes this -20.
                page.AddChild(new ToggleButtonDescriptor(speed) { Location = new SerializablePoint(-20, 10), Size = new SerializableSize(120, 24) });
                var telemetry = new Mock<ITelemetry>();
                string export = _files.PathOf("validation.csv");
                // The out parameter of the save prompt gives back the csv path, so Export writes
                // there without showing a dialog.
                _userInteraction.Setup(ui => ui.PromptToSaveFileName(out export, It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), ".csv"))
                    .Returns(true);
                var panel = new ValidationPanelViewModel(tool, null, _userInteraction.Object, telemetry.Object);
                // Before Validate runs there are no results, so nothing can be exported.
                Assert.False(panel.CanExport());

                panel.Validate();

                // Exactly one result of the location rule is expected, for the toggle button at
                // -20.
                var misplaced = Assert.Single(panel.ValidationResults, result => result.RuleType == typeof(InvalidLocationToolValidationRule));
                Assert.Equal(panel.ValidationResults.Count, panel.ValidationResultsCount);
                // The rule that is off by default did not run; usage reporting hears of what did.
                Assert.DoesNotContain(panel.ValidationResults, result => result.RuleType == typeof(SidParametersNotUsedToolValidationRule));
                // Telemetry must receive the tool's name, the panel's own rules and results that
                // include the misplaced control.
                telemetry.Verify(t => t.ToolValidated("Pump", panel.Rules, It.Is<System.Collections.Generic.IEnumerable<IValidationResult>>(results => results.Contains(misplaced))));

                Assert.True(panel.CanExport());
                // Export writes to the path the mocked prompt returned.
                panel.Export();
                var lines = File.ReadAllLines(export);
                Assert.Contains("Service Tool Name : Pump", lines);
                Assert.Contains(lines, line => line.Contains("component location. X value is set to '-20'."));
            }
        }

        [Fact]
        public void ACanNetworkKeepsWhatTheConnectionPanelSetsInTheApplicationsStoreAndConnectsWithIt()
        {
            // No CAN network was used before: a new one starts from its defaults (CANopen and XCP).
            WpfApplicationProperties.Singleton.LastUsedCanNetworkName = string.Empty;
            // Registering the adapter as panel lists a CAN network named Loopback - panel.
            // Clearing the last used name above leaves no earlier network for it to copy, as
            // StartupTests shows a new network does.
            var bus = new LoopbackBus();
            var adapter = LoopbackCanChannelBuilder.Register(bus, "panel");
            // Loop is installed as the provider's context for this test. The previous context is
            // put back and Loop is disposed in finally.
            var context = new Loop();
            var previous = SynchronizationContextProvider.Singleton.Context;
            SynchronizationContextProvider.Singleton.Context = context;
            try
            {
                // The XCP slave sits on the same bus with the identifier pair 0x7E0 and 0x7E8, the
                // same pair given below as the XCP device identifier.
                using (var slave = new XcpSlave.XcpSlave(0))
                using (new XcpSlave.CanPort(slave, bus, new CanIdentifier(false, 0x7E0), new CanIdentifier(false, 0x7E8)))
                {
                    // Each call creates the networks again from NetworkPropertiesStore.Singleton
                    // and picks the loopback one, so a second call shows what the store kept.
                    INetwork Network() => CanNetwork.CreateNetworks(NetworkPropertiesStore.Singleton,
                        new ICanApplicationProtocolFactory[] { new Obtanix.CanOpen.ApplicationProtocolFactory(), new Obtanix.Xcp.Can.ApplicationProtocolFactory() }, false)
                        .Single(network => network.ToString() == "Loopback - panel");
                    var listed = Network();
                    var properties = (CanNetwork.NetworkProperties)listed.Properties;
                    // As the panel's views set them: the protocol chosen, the device's identifiers, the baud rate.
                    // The network keeps them in the store; listed again, a network has them.
                    var xcp = properties.Protocols.OfType<XcpProtocolProperties>().Single();
                    // Each setting is made on the properties object the first listing returned.
                    properties.CurrentProtocol = xcp;
                    xcp.DeviceId = new XcpProtocolProperties.DeviceIdentifier(new CanIdentifier(false, 0x7E0), new CanIdentifier(false, 0x7E8));
                    properties.CurrentBaudRate = BaudRateMode.Baud_500KBit;

                    // The application's store hands back the very object the panel changed.
                    Assert.Same(properties, WpfApplicationProperties.Singleton.GetNetworkProperties("Loopback - panel", null));
                    var network = Network();
                    // A network created afterwards shares that same properties object.
                    Assert.Same(properties, network.Properties);
                    var connected = new BlockingCollection<ISession>();
                    string failed = null;
                    // Subscribing and connecting are posted together to the installed context, so
                    // the handler is attached before any session is created.
                    context.Post(state =>
                    {
                        // Every session created gets a Connected handler, which hands the session
                        // to the test thread through the blocking collection.
                        network.SessionCreated += session => session.Connected += (s, reconnected) => connected.Add(s);
                        // The callback stores the text of the device that failed, which becomes
                        // the assert message below if no session connects.
                        network.Connect(false, device => failed = device);
                    }, null);

                    // Waits up to 30 seconds for a connected session.
                    Assert.True(connected.TryTake(out _, TimeSpan.FromSeconds(30)), failed);
                    // Send runs Disconnect on the context and waits for it, so the network is
                    // disconnected before both instances are disposed.
                    context.Send(state => network.Disconnect(), null);
                    listed.Dispose();
                    network.Dispose();
                }
            }
            finally
            {
                // Runs even when an assert fails, since both the context and the adapter
                // registration outlive the test.
                SynchronizationContextProvider.Singleton.Context = previous;
                adapter.Unregister();
                context.Dispose();
            }
        }
    }
}
