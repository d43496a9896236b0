/*
 * Tests of dialog view models around tools and settings files: language choice, sealed tool
 * creation, the diagnostics log, choosing and exporting settings editors, and editing array grid
 * cells. Each instance gets its own temporary folder and a SettingsManagerService whose mocked
 * services supply a view factory. That factory records every view model it is asked to show in
 * _shown, so tests read _shown to learn which editor opened. Tests that set process-wide state
 * (LocalizationProvider, Trace listeners, the SynchronizationContextProvider context) restore it
 * in finally blocks. Dispose deletes the test files and the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using Ionic.Utils.Zip;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.Diagnostics;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The dialogs of the application's jobs: the language of a tool with resource files, a
    /// sealed tool file, the diagnostics log, the editor a settings file opens in, the settings
    /// editors' export, file properties and load message, and one value for cells of an array
    /// grid.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class DialogsTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each instance its own folder, and xUnit creates a new instance
        /// for each test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DialogsTests-" + Guid.NewGuid().ToString("N"));
        private readonly Obtanix.Settings.Tests.TestFiles _files = new Obtanix.Settings.Tests.TestFiles();
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();
        /// <summary>
        /// Every view model handed to the view factory, in the order editors were opened.
        /// </summary>
        private readonly List<object> _shown = new List<object>();
        private readonly Mock<IToolDocumentProvider> _toolDocumentProvider = new Mock<IToolDocumentProvider>();
        private readonly SettingsManagerService _manager;

        public DialogsTests()
        {
            Directory.CreateDirectory(_folder);
            // The application's view factory: a window for each editor the manager opens.
            var viewFactory = new Mock<ISettingsViewFactory>();
            // Records the view model and returns a mocked window, so the manager believes an
            // editor window was shown.
            viewFactory.Setup(factory => factory.GetView(It.IsAny<object>(), It.IsAny<object>()))
                .Returns<object, object>((viewModel, owner) =>
                {
                    _shown.Add(viewModel);
                    return new Mock<IWindowView>().Object;
                });
            var services = new Mock<IServiceProvider>();
            services.Setup(provider => provider.GetService(typeof(ISettingsViewFactory))).Returns(viewFactory.Object);
            services.Setup(provider => provider.GetService(typeof(IToolDocumentProvider))).Returns(_toolDocumentProvider.Object);
            // The main window's search, which a designed editor run on a file points at itself.
            services.Setup(provider => provider.GetService(typeof(ISearchWindowService))).Returns(new Mock<ISearchWindowService>().Object);
            // The manager gets its view factory and tool provider only through this mocked service
            // provider.
            _manager = new SettingsManagerService(_userInteraction.Object, services.Object, null);
        }

        public void Dispose()
        {
            _files.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheLanguageChosenAmongTheToolsResourceFilesBecomesTheCurrentCulture()
        {
            // The resources folder is named after the tool file and holds one German resource
            // file.
            string resources = Directory.CreateDirectory(Path.Combine(_folder, "pump.wtool.Resources")).FullName;
            using (var writer = new ResourceWriter(Path.Combine(resources, "de-DE.resources")))
            {
                writer.AddResource("Greeting", "Hallo");
            }
            // Sets a process-wide folder, which the finally block below resets.
            LocalizationProvider.ResourcesFolder = new DirectoryInfo(resources);
            try
            {
                var languageSelection = new LanguageSelectionViewModel();

                // The default locale is offered first, and is the current one.
                Assert.Equal(new[] { "en-US", "de-DE" }, languageSelection.Languages.Select(language => language.Name));
                Assert.Equal("en-US", languageSelection.SelectedLanguage.Name);

                languageSelection.SelectedLanguage = languageSelection.Languages[1];
                languageSelection.AssignSelectedLanguage();

                Assert.Equal(CultureInfo.GetCultureInfo("de-DE"), LocalizationProvider.CurrentCulture);
                // After assignment, text is read from the German file instead of the fallback
                // "Hello".
                Assert.Equal("Hallo", LocalizationProvider.LocalizedText("Greeting", "Hello"));
            }
            finally
            {
                // Restores global localization state so later tests see the default culture.
                LocalizationProvider.CurrentCulture = null;
                LocalizationProvider.Clear();
            }
        }

        [Fact]
        public void ASealedToolHoldsTheToolItsSidFilesAndTheirSecurityLibrariesAndOpensAsOne()
        {
            using (var sid = SidWithSecurityLibraries())
            using (var tool = SavedTool(sid))
            {
                var creation = new SealedToolFileCreationViewModel(tool, null, _userInteraction.Object);
                // The sealed file name is taken from the tool's file, in the same folder, with the
                // .wstool extension.
                Assert.Equal(Path.Combine(_folder, "pump.wstool"), creation.FileName);

                creation.Create();

                // A true DialogResult signals success and closes the dialog.
                Assert.True(creation.DialogResult);
                using (var sealedTool = SealedToolDocument.Open(creation.FileName, "pump", null, null))
                {
                    Assert.Equal("Overview", sealedTool.ToolDocument.CurrentOnlineView.Pages.GetPage(0).DisplayName);
                    // The sealed file reopens with its own copy of the SID, found by
                    // specification.
                    Assert.Equal("Pump Version-1", Assert.Single(sealedTool.GetFirstCompatibleSidDocuments(new[] { "Pump Version-1" })).Specification);
                }
                var entries = EntriesOf(creation.FileName);
                Assert.Contains(entries, entry => entry.EndsWith("x64/seed.dll"));
                Assert.Contains(entries, entry => entry.EndsWith("x86/seed.dll"));
                // No temporary file is left behind after creation.
                Assert.False(File.Exists(creation.FileName + ".tmp"));
            }
        }

        [Fact]
        public void ASealedToolIsNotCreatedOfAChangedToolOrWithoutTheFilesItNeeds()
        {
            using (var sid = SidWithSecurityLibraries())
            using (var tool = SavedTool(sid))
            {
                var creation = new SealedToolFileCreationViewModel(tool, null, _userInteraction.Object);

                // The security library the SID names is missing.
                File.Delete(Path.Combine(_folder, "x86", "seed.dll"));
                creation.Create();
                _userInteraction.Verify(ui => ui.DisplayError(It.IsAny<string>(), It.Is<string>(message => message.Contains("seed.dll"))));

                // A tool changed since it was saved.
                tool.CurrentOnlineView.PageContainers.AddPage(new Page("Motor"));
                creation.Create();
                _userInteraction.Verify(ui => ui.InformUser(It.IsAny<string>(), "Save the tool before creating a sealed tool."));

                // Neither failure sets a result or writes the sealed file.
                Assert.Null(creation.DialogResult);
                Assert.False(File.Exists(creation.FileName));
            }
        }

        [Fact]
        public void TheDiagnosticsShowTheLogAndFollowTheTraceUntilDisposed()
        {
            string logPath = Path.Combine(_folder, DiagnosticLogger.DiagnosticFileName);
            using (var logger = new DiagnosticLogger(logPath))
            {
                // Added as a trace listener so Trace.WriteLine calls reach the logger, and removed
                // again in finally.
                Trace.Listeners.Add(logger);
                try
                {
                    Trace.WriteLine("Opening tool:  pump.wtool");
                    var diagnostics = new DiagnosticsViewModel(logger);
                    diagnostics.SetUserInteraction(_userInteraction.Object);
                    var changes = new List<string>();
                    diagnostics.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

                    // The view model shows lines logged before it was created.
                    Assert.Contains("Opening tool:  pump.wtool", diagnostics.DiagnosticsText);

                    Trace.WriteLine("Connected to pump");
                    Assert.Contains(nameof(DiagnosticsViewModel.DiagnosticsText), changes);
                    // Later lines raise PropertyChanged for the text and appear with a time stamp
                    // down to milliseconds.
                    Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3} Connected to pump", diagnostics.DiagnosticsText);

                    diagnostics.Dispose();
                    Trace.WriteLine("Closing tool");
                    // After Dispose, the view model no longer follows the log.
                    Assert.DoesNotContain("Closing tool", diagnostics.DiagnosticsText);
                }
                finally
                {
                    Trace.Listeners.Remove(logger);
                }
            }
        }

        [Fact]
        public void ASettingsFileOpensInTheEditorChosenAmongTheGenericAndTheToolsDesignedEditors()
        {
            var sid = _files.PumpSid(1);
            using (var tool = new ToolDocument(sid))
            using (var settings = new SettingsFile(sid) { FilePath = _files.PathOf("pump.wset") })
            {
                // With no tool open there is nothing to choose: the generic editor opens.
                Assert.True(_manager.EditSettingsFile(settings, SettingsEditorTitleFactory.CreatedFromFile(settings)));
                Assert.IsType<GenericSettingsEditorViewModel>(Assert.Single(_shown));
                _userInteraction.Verify(ui => ui.ShowDialog(It.IsAny<object>()), Times.Never);

                _toolDocumentProvider.Setup(provider => provider.ToolDocument).Returns(tool);
                _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<EditorSelectionViewModel>())).Returns(false);
                // A cancelled selection dialog makes EditSettingsFile return false, and no further
                // editor is shown.
                Assert.False(_manager.EditSettingsFile(settings, SettingsEditorTitleFactory.CreatedFromFile(settings)));
                Assert.Single(_shown);

                _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<EditorSelectionViewModel>()))
                    .Returns<EditorSelectionViewModel>(selection =>
                    {
                        Assert.Equal(new[] { "Generic Editor", "Settings View" }, selection.Editors.Select(editor => editor.Name));
                        // The tool's designed editor is preselected over the generic one.
                        Assert.Same(selection.Editors[1], selection.SelectedEditor);
                        selection.Select();
                        // Select sets DialogResult, and the mocked dialog returns it as the user's
                        // answer.
                        return selection.DialogResult == true;
                    });
                Assert.True(_manager.EditSettingsFile(settings, SettingsEditorTitleFactory.CreatedFromFile(settings)));

                var designed = Assert.IsType<DesignedSettingsEditorViewModel>(_shown.Last());
                Assert.Same(settings, designed.SettingsFile);
                // An editor opened on a file is not in design mode.
                Assert.False(designed.InitializedInDesignMode);
                Assert.True(designed.ContainsSettingsView(tool.SettingsViews.Single()));
            }
        }

        [Fact]
        public void AFileOfAnotherSidIsOfferedOnlyTheGenericEditor()
        {
            using (var tool = new ToolDocument(_files.PumpSid(1)))
            {
                var other = new SettingsFile(_files.PumpSid(2));

                // The settings file uses a different version of the pump SID than the tool, so
                // none of the tool's settings views can edit it.
                var selection = new EditorSelectionViewModel(other, tool.SettingsViews);

                Assert.Equal("Generic Editor", Assert.Single(selection.Editors).Name);
            }
        }

        [Fact]
        public void TheEditorExportsAsATreeWhenChosenAndReportsAFileItCannotWrite()
        {
            var editor = OpenGenericEditor();
            string report = _files.PathOf("pump.htm");
            _userInteraction.Setup(ui => ui.ShowDialog(It.IsAny<ExportViewModel>()))
                .Returns<ExportViewModel>(dialog =>
                {
                    dialog.SetUserInteraction(_userInteraction.Object);
                    // A folder cannot be written as the report: the dialog stays open.
                    dialog.FileName = _files.Folder;
                    dialog.Export();
                    Assert.Null(dialog.DialogResult);

                    dialog.FileName = report;
                    // Hierarchical export writes the report as a tree.
                    dialog.IsHierarchical = true;
                    dialog.Export();
                    return dialog.DialogResult == true;
                });

            // Export returns what the mocked dialog returned: true after the second attempt
            // succeeds.
            Assert.True(editor.Export());

            _userInteraction.Verify(ui => ui.DisplayError(It.IsAny<string>(), It.Is<string>(message => message.StartsWith("Cannot export"))), Times.Once);
            // Strips whitespace between tags so the check does not depend on how the report is
            // indented.
            string html = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(report), @">\s+<", "><");
            Assert.Contains("<tr><td width=\"100\" class=\"ParameterName\">Motor</td></tr>", html);
        }

        [Fact]
        public void OneValueIsWrittenToTheSelectedCellsOfAnArrayGridOnceTheGridAcceptsIt()
        {
            var context = new PumpContext();
            // Work posted through the provider's context runs only when the test pumps it, as
            // PumpUntil does below.
            SynchronizationContextProvider.Singleton.Context = context;
            var device = new TestDevice();
            var registry = new ParameterDocumentUserRegistry();
            var polling = new ParameterPollingGroupProvider();
            try
            {
                var sid = TestSid.Create();
                // A three-element Int16 array used for both the axis and the output of the lookup
                // table.
                var type = new ArrayDescriptor(TestSid.Int16, 3);
                var boost = new LookupTableDescriptor(TestSid.Basic("Boost", 0x610, type),
                    new[] { TestSid.Basic("BoostAxis", 0x600, type) }, new[] { new ParameterName("Speed") });
                sid.LookupTableDescriptors.Add(boost.Name, boost);
                var session = new TestSession(device, sid);
                session.Connect();
                var engine = new DeviceName("Engine");
                var document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(engine, sid), session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
                // Device values are stored under the same numbers given to TestSid.Basic for the
                // axis and the table.
                device.Store(0x600, type, new TextValue(new[] { "0", "50", "100" }));
                device.Store(0x610, type, new TextValue(new[] { "10", "20", "30" }));
                device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("60"));
                var descriptor = new LookupTable2DDescriptor(new LocalizedString("Speed"), new LocalizedString("Boost"),
                    new ToolParameterName(engine, new ParameterName("Boost")), boost);
                using (var table = new LookupTable2DViewModel(descriptor, null, registry, () => polling, _userInteraction.Object, null))
                {
                    // Announcing the document lets the table view model bind to its parameters and
                    // start reading them.
                    registry.ParametersAvailable(document);
                    var grid = table.OutputArrayGridViewModel;
                    // Waits until the last output cell shows the device's value, so the grid holds
                    // data before cells are selected.
                    Assert.True(context.PumpUntil(() => grid.CellViewModels.Last().ParameterValue == "30"));
                    // The output is a column: its second and third cells.
                    grid.SetSelectedRange(1, 0, 2, 0);

                    var edit = new ArrayGridEditViewModel(grid);
                    // The dialog starts with the first selected cell's value, "20", and its title
                    // counts the selected cells.
                    Assert.Equal("20", edit.Value);
                    Assert.StartsWith("2 cells", edit.Title);

                    edit.Value = "fast";
                    edit.Apply();
                    // A value the grid cannot parse sets an error and keeps the dialog open.
                    Assert.Contains("not a number", edit.Error);
                    Assert.Null(edit.DialogResult);

                    edit.Value = "35";
                    edit.Apply();
                    Assert.True(edit.DialogResult);
                    // Both selected cells change to 35 while the unselected first cell keeps 10.
                    Assert.True(context.PumpUntil(() => device.Load(0x610, type).Elements.Select(element => element.ToString()).SequenceEqual(new[] { "10", "35", "35" })));
                }
            }
            finally
            {
                registry.Dispose();
                polling.Dispose();
                // Clears the global context so later tests do not pump this one.
                SynchronizationContextProvider.Singleton.Context = null;
            }
        }

        /// <summary>
        /// A copy of a test SID in the test's folder that names a 64-bit and a 32-bit security
        /// library beside it.
        /// </summary>
        private SidDocument SidWithSecurityLibraries()
        {
            // Copies the SID into the test's folder, so relative library paths resolve beside it.
            string sidPath = Path.Combine(_folder, "pump.sid");
            File.Copy(_files.PumpSid(1).FilePath, sidPath);
            foreach (string platform in new[] { "x64", "x86" })
            {
                Directory.CreateDirectory(Path.Combine(_folder, platform));
                File.WriteAllText(Path.Combine(_folder, platform, "seed.dll"), "seed and key of " + platform);
            }
            var sid = new SidDocument(sidPath);
            // Relative library paths, resolved against the SID's folder, so deleting a file under
            // _folder makes it missing.
            sid.XcpApplicationProtocolConfiguration.x64SeedAndKeyFunctionDllPath = Path.Combine("x64", "seed.dll");
            sid.XcpApplicationProtocolConfiguration.x86SeedAndKeyFunctionDllPath = Path.Combine("x86", "seed.dll");
            return sid;
        }

        /// <summary>
        /// Saves a tool with one page and then sets its file name, so it counts as saved and the
        /// sealed file is named after it.
        /// </summary>
        private ToolDocument SavedTool(ISidDocument sid)
        {
            var tool = new ToolDocument(sid) { ToolName = new LocalizedString("Pump service") };
            tool.CurrentOnlineView.PageContainers.AddPage(new Page("Overview"));
            string toolPath = Path.Combine(_folder, "pump.wtool");
            using (var file = File.Create(toolPath))
            {
                tool.SaveTo(toolPath, file);
            }
            tool.FileName = toolPath;
            return tool;
        }

        private static List<string> EntriesOf(string sealedToolPath)
        {
            // The sealed file is read through a FormattedStream wrapper before ZipFile can list
            // its entries.
            using (var stream = File.OpenRead(sealedToolPath))
            using (var zipFile = ZipFile.Read(new FormattedStream(stream)))
            {
                return zipFile.EntryFilenames.ToList();
            }
        }

        private GenericSettingsEditorViewModel OpenGenericEditor()
        {
            // The settings are saved first, so the file exists on disk before an editor opens it;
            // a save failure throws.
            var settings = new SettingsFile(_files.PumpSid(1)) { FilePath = _files.PathOf("pump.wset") };
            bool saved = false;
            settings.Save(() => saved = true, failure => throw new InvalidOperationException(failure));
            Assert.True(saved);
            _manager.OpenGenericEditor(settings, SettingsEditorTitleFactory.CreatedFromFile(settings));
            // The manager reports the opened editor only through the view factory, so it is taken
            // from the last shown view model.
            return (GenericSettingsEditorViewModel)_shown.Last();
        }
    }
}
