/*
 * Tests ToolKit's tool documents and online page navigation against a test SID and an in-memory
 * test device. The constructor builds a tool whose online view holds Overview, a Service folder
 * containing Pump, and Log, plus a boolean Running parameter at a fixed device address. It
 * installs a pumpable synchronization context as the shared singleton, and Dispose resets it.
 * Asynchronous page updates are awaited with PumpUntil, and the collection attribute keeps these
 * tests from running alongside others that share the singleton. Further tests cover the home page,
 * the properties editor and validation rules, quick-tool save and reopen, refused formats, a
 * version 13 binary tool, a legacy enum row and sealed tools with packed SIDs.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.LegacyUISerialization;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKitCore.Tool.Serialization;
using Obtanix.ToolKitCore.ToolValidation;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Pages in folders shown by the value of a parameter and navigated, the home
    /// page, a tool saved and opened (JSON, legacy binary, sealed), a quick tool made from a SID.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// The device address of the Running parameter; tests write its value there through
        /// TestDevice.Store.
        /// </summary>
        private const uint RunningAddress = 0x500;

        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        /// <summary>
        /// The SID the tool is built on. Running is added to it in the constructor, before the
        /// ToolDocument is created from it.
        /// </summary>
        private readonly NullSidDocument _sid = TestSid.Create();
        private readonly ParameterDescriptor _running = TestSid.Basic("Running", RunningAddress, new BooleanDescriptor(8));
        private readonly ToolDocument _tool;
        private readonly OnlineView _view;
        private readonly DeviceName _deviceName;
        private readonly Page _overview = new Page("Overview");
        private readonly PageFolderDescriptor _service = new PageFolderDescriptor("Service");
        private readonly Page _pump = new Page("Pump");
        private readonly Page _log = new Page("Log");

        public CoreTests()
        {
            // Sets the process-wide context that view models post their updates to. It is shared
            // state, which is why the class sits in a named collection.
            SynchronizationContextProvider.Singleton.Context = _context;
            _sid.ParameterDescriptors.Add(_running.Name, _running);
            _tool = new ToolDocument(_sid);
            _view = _tool.CurrentOnlineView;
            // The device name under the empty key is the one visibility rules and
            // ParameterDocument use to address Running.
            _deviceName = _view.GetDeviceName(string.Empty);
            _view.PageContainers.AddPage(_overview);
            _view.PageContainers.AddFolder(_service);
            _service.PageContainers.AddPage(_pump);
            // Resulting top-level order: Overview, Service (holding Pump), Log.
            _view.PageContainers.AddPage(_log);
        }

        public void Dispose()
        {
            _tool.Dispose();
            // Resetting to null keeps later tests from posting into this test's PumpContext.
            SynchronizationContextProvider.Singleton.Context = null;
        }

        private PagesViewModel Pages()
        {
            // Builds a page view model directly over the tool's online view, with a fresh service
            // container and a mocked user interaction.
            return new PagesViewModel(_view, new ServiceContainer(), Mock.Of<IUserInteraction>(), false);
        }

        private static string[] Names(PagesViewModel pages)
        {
            return pages.PageContainerViewModels.Select(item => item.Name).ToArray();
        }

        /// <summary>
        /// Connects a TestSession to the shared device and SID, and wraps it in a ParameterDocument
        /// that maps the tool's device name to the SID. Values stored on _device before this
        /// document is handed over become the values it reports.
        /// </summary>
        private ParameterDocument Document()
        {
            var session = new TestSession(_device, _sid);
            session.Connect();
            return new ParameterDocument(new ToolDeviceToSidSpecificationsMap(_deviceName, _sid), session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
        }

        /// <summary>
        /// A minimal provider: New stores the document and raises NewToolDocumentOpened. The other
        /// two events are declared but never raised here.
        /// </summary>
        private sealed class ToolProvider : IToolDocumentProvider
        {
            public ToolDocument ToolDocument { get; private set; }

            public event Action NewToolDocumentOpened;

            public event Action ToolDocumentOpened;

            public event Action<ToolDocument> ToolDocumentClosed;

            public void New(ToolDocument toolDocument)
            {
                ToolDocument = toolDocument;
                NewToolDocumentOpened?.Invoke();
            }
        }

        /// <summary>The number format class of version 13 files.</summary>
        [Serializable]
        private sealed class Version13Format : ISerializable
        {
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("_numberFormat", "f3");
            }
        }

        /// <summary>A round gauge as version 13 wrote it.</summary>
        private sealed class Version13RoundGauge : ISerializationSurrogate
        {
            /// <summary>
            /// Serializes a round gauge with version 13's field names. Bounds at (10, 20) should
            /// become the gauge's location and the 250 maximum its MaximumValue when read back.
            /// </summary>
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                info.AddValue("_format", new Version13Format());
                info.AddValue("Bounds", new Rectangle(10, 20, 150, 150));
                info.AddValue("_identifierLabel.Text", "Pressure");
                info.AddValue("_roundGauge.Units", "bar");
                info.AddValue("_roundGauge.ParameterName", new ParameterName("Speed"));
                info.AddValue("_roundGauge.MaximumValue", 250f);
                info.AddValue("_roundGauge.MinimumValue", 5f);
                info.AddValue("_roundGauge.Multiplier", 1f);
                info.AddValue("_roundGauge.NeedleColor", Color.Red);
                info.AddValue("_roundGauge.SweepColor", Color.Lime);
            }

            /// <summary>
            /// Only used for writing; reading through this surrogate is not supported.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => throw new NotSupportedException();
        }

        private sealed class Version13Names : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName) => throw new NotSupportedException();

            /// <summary>
            /// Leaving both names null lets the formatter use each type's own names. Only
            /// Version13Format is given the old assembly and type name, so the stream refers to the
            /// class version 13 used.
            /// </summary>
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = null;
                if (serializedType == typeof(Version13Format))
                {
                    assemblyName = "ToolKit, Version=1.0.13.0, Culture=neutral, PublicKeyToken=null";
                    typeName = "Obtanix.ToolKit.Tool.FormatClass";
                }
            }
        }

        /// <summary>
        /// Serializes a tool with its properties to JSON text, used as a whole-document fingerprint
        /// when comparing a saved tool with the reopened one.
        /// </summary>
        private static string Json(ToolDocument tool)
        {
            using (var stream = new MemoryStream())
            {
                new ToolDocumentJsonSerializer().Serialize(tool, tool.ToolProperties, stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Produces a stream that starts with a format header of the given type and version,
        /// followed by 16 zero bytes, and rewinds it so Open or GetToolProperties reads the header
        /// first.
        /// </summary>
        private static MemoryStream Header(FormattedStream.FormatTypes type, int version)
        {
            var stream = new MemoryStream();
            new FormattedStream(stream, type, version).Write(new byte[16], 0, 16);
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void PagesInFoldersAreShownAndNavigatedByTheValueOfTheParameterThatControlsThem()
        {
            var rule = new PageContainersVisibilityConfiguration(_running, new ToolParameterName(_deviceName, _running.Name), _service);
            // Maps the False value of Running to hidden for the Service folder; other values keep
            // their defaults.
            rule.PageContainerVisibilityMappings[_service.Guid].ValueMap[bool.FalseString] = false;
            _view.UpdatePageContainersVisibilityConfiguration(_service, rule);
            Assert.Same(rule, _view.GetPageContainersVisibilityConfiguration(_service));

            // The run-mode pages of the open tool.
            var services = new ServiceContainer();
            var provider = new ToolProvider();
            services.AddService(typeof(IToolDocumentProvider), provider);
            var state = new Mock<IApplicationStateService>();
            // The mocked application state reports run mode, not designing, so visibility rules
            // apply.
            state.SetupProperty(s => s.Designing, false);
            services.AddService(typeof(IApplicationStateService), state.Object);
            provider.New(_tool);
            // The online view model finds the open tool through the IToolDocumentProvider
            // registered in the services.
            var pages = new OnlinePagesViewModel(services, Mock.Of<IUserInteraction>(), 0);
            // No device yet: the rule's "value unavailable" entry shows the folder; next goes into it.
            Assert.Equal(new[] { "Overview", "Service", "Log" }, Names(pages));
            Assert.Equal("Pump", pages.PageContainerViewModels[1].Children.Single().Name);
            Assert.Same(_overview, pages.CurrentPage);
            pages.GotoNextPage();
            Assert.Same(_pump, pages.CurrentPage);
            // The parent stack runs from the nearest container outwards: the Service folder, then
            // the online view.
            Assert.Equal(new ToolGraph.IToolGraphNode[] { _service, _view }, pages.GetParentPageContainerStack(_pump).ToArray());

            // The device says the pump is not running: the folder goes, and with it the page shown.
            var document = Document();
            // Running is stored as False before the document is handed over, so the first value
            // the view model reads hides the folder.
            _device.Store(RunningAddress, _running.DataTypeDescriptor, new TextValue("False"));
            pages.ParameterDocumentAvailable(document);
            // The update arrives through the synchronization context, so the test pumps until the
            // folder is gone instead of asserting at once.
            Assert.True(_context.PumpUntil(() => pages.PageContainerViewModels.Count == 2));
            Assert.Equal(new[] { "Overview", "Log" }, Names(pages));
            Assert.Same(_overview, pages.CurrentPage);
            pages.GotoNextPage();
            Assert.Same(_log, pages.CurrentPage);
            Assert.DoesNotContain(_service, pages.GetChildPageContainers(null));
            // Managing the pages of the online view still reaches the hidden ones.
            Assert.Same(_pump, pages.GetPage("Pump"));
            // The designer shows every page.
            state.Object.Designing = true;
            // Setting the mocked property raises nothing by itself; the PropertyChanged event for
            // Designing is what makes the view model recompute.
            state.Raise(s => s.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs("Designing"));
            Assert.Equal(new[] { "Overview", "Service", "Log" }, Names(pages));
            state.Object.Designing = false;
            state.Raise(s => s.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs("Designing"));
            Assert.Equal(new[] { "Overview", "Log" }, Names(pages));

            // Running again when the device comes back: the folder is back.
            pages.ParameterDocumentUnavailable(document);
            _device.Store(RunningAddress, _running.DataTypeDescriptor, new TextValue("True"));
            pages.ParameterDocumentAvailable(document);
            Assert.True(_context.PumpUntil(() => pages.PageContainerViewModels.Count == 3));
            // Stepping back reaches Pump, showing the restored folder is part of the navigation
            // order again.
            pages.GotoPreviousPage();
            Assert.Same(_pump, pages.CurrentPage);
        }

        [Fact]
        public void TheHomePageIsShownFirstUnlessTheToolHidesIt()
        {
            // Including the home page puts it before all other containers and makes it the current
            // page.
            _tool.IncludeHomePageInOnlineViews();
            var pages = Pages();
            Assert.Equal(new[] { "Home", "Overview", "Service", "Log" }, Names(pages));
            Assert.Same(_tool.ToolHomePage, pages.CurrentPage);

            // Hiding the home page updates the existing view model: it leaves the list, and
            // Overview becomes current.
            _tool.HideHomePage = true;
            Assert.Equal(new[] { "Overview", "Service", "Log" }, Names(pages));
            Assert.Same(_overview, pages.CurrentPage);
        }

        [Fact]
        public void TheToolPropertiesEditorEditsTheToolUntilItsControllerIsDisposed()
        {
            using (var panel = new ToolPropertiesEditorPanel())
            {
                // The controller connects the panel's settings to the tool. The second half shows
                // that after Dispose a panel change no longer reaches the tool.
                var controller = new ToolPropertiesEditorPanelController(panel, _tool, null);
                panel.ShowToolPropertiesOnHomePage = true;
                Assert.True(_tool.ShowPropertiesOnHomePage);

                controller.Dispose();
                panel.ShowToolPropertiesOnHomePage = false;
                Assert.True(_tool.ShowPropertiesOnHomePage);
            }
        }

        [Fact]
        public void TheToolPropertiesPanelOfTheHomePageIsCheckedForItsHeightOnly()
        {
            _tool.IncludeHomePageInOnlineViews();
            _tool.ShowPropertiesOnHomePage = true;
            // Showing properties on the home page adds exactly one ToolPropertiesPanelDescriptor
            // to it.
            var panel = _tool.ToolHomePage.Children.OfType<ToolPropertiesPanelDescriptor>().Single();
            var rule = new InvalidSizeToolValidationRule(_tool, true, true);
            // The panel spans the page: no width of its own.
            Assert.Equal(0, panel.Size.Width);
            Assert.Empty(rule.Validate());

            panel.Height = 0;
            // A zero height gives one result, whose message names the value.
            Assert.Contains("Height value is set to '0'", Assert.Single(rule.Validate()).ValidationMessage);
            _tool.ShowPropertiesOnHomePage = false;
            // Turning the setting off removes the panel again, leaving the home page without
            // children.
            Assert.Empty(_tool.ToolHomePage.Children);
        }

        [Fact]
        public void AVisibilityRuleOnAParameterTheSidLacksIsReportedWithItsFolder()
        {
            // Stopped is never added to _sid, so the rule that uses it refers to a parameter the
            // SID lacks.
            var missing = TestSid.Basic("Stopped", 0x600, new BooleanDescriptor(8));
            _view.UpdatePageContainersVisibilityConfiguration(_pump, new PageContainersVisibilityConfiguration(missing, new ToolParameterName(_deviceName, missing.Name), _pump));

            var result = Assert.Single(new ParameterNotFoundInSidToolValidationRule(_tool, true, true).Validate());
            Assert.Equal("Page 'Pump' Visibility Configuration parameter '" + new ToolParameterName(_deviceName, missing.Name) + "' not found in sid.", result.ValidationMessage);
            // The result is grouped by the folder holding the page (Service) and, above it, by the
            // online view.
            Assert.Equal("Service", result.GroupName);
            Assert.Equal("Online View", result.MainGroupName);
        }

        [Fact]
        public void AQuickToolMadeFromASidIsSavedAndOpensAgainEqual()
        {
            using (var sid = new PumpSid())
            {
                var services = new ServiceContainer();
                var provider = new ToolProvider();
                services.AddService(typeof(IToolDocumentProvider), provider);
                var pages = new PagesViewModel(services, Mock.Of<IUserInteraction>());
                var quickTools = new QuickToolService(pages, services, provider, () => { });
                var tool = quickTools.CreateToolDocument(sid.Document);
                provider.New(tool);
                Assert.True(tool.IsQuickTool);
                Assert.Same(quickTools, services.GetService(typeof(IDeviceParametersProvider)));

                // Each added page appears in the view model in order, and the trend chart page,
                // added last, becomes current with a single trend chart on it.
                var blank = quickTools.AddBlankPage();
                var trend = quickTools.AddTrendChartPage();
                Assert.Equal(new[] { "Page", "Trend Chart" }, Names(pages));
                Assert.Same(trend, pages.CurrentPage);
                Assert.IsType<TrendChartDescriptor>(trend.Children.Single());
                var folder = new PageFolderDescriptor("Service");
                tool.CurrentOnlineView.PageContainers.AddFolder(folder);
                folder.PageContainers.AddPage(new Page("Pump"));
                var rule = new PageContainersVisibilityConfiguration(_running, new ToolParameterName(tool.CurrentOnlineView.GetDeviceName(string.Empty), _running.Name), folder);
                // The same kind of visibility rule as in the navigation test, here to check that
                // it survives saving.
                rule.PageContainerVisibilityMappings[folder.Guid].ValueMap[bool.FalseString] = false;
                tool.CurrentOnlineView.UpdatePageContainersVisibilityConfiguration(folder, rule);

                var file = new MemoryStream();
                // Saving records the file name and clears HasChanged.
                tool.SaveTo("pump.tool", file);
                Assert.Equal("pump.tool", tool.FileName);
                Assert.False(tool.HasChanged);
                // GetToolProperties reads just the properties from a fresh copy of the saved
                // bytes, without opening the tool.
                Assert.Equal("Pump control", ToolDocument.GetToolProperties("pump.tool", new MemoryStream(file.ToArray())).ToolName.ToString());

                using (var opened = ToolDocument.Open(new MemoryStream(file.ToArray()), "pump", null, services))
                {
                    // Equal JSON means the reopened tool matches the saved one in every serialized
                    // part, not just those asserted below.
                    Assert.Equal(Json(tool), Json(opened));
                    Assert.True(opened.IsQuickTool);
                    Assert.False(opened.IsNewTool);
                    var view = opened.CurrentOnlineView;
                    // The containers come back in their saved order, identified by GUID.
                    Assert.Equal(new[] { blank.Guid, trend.Guid, folder.Guid }, view.PageContainers.Select(page => page.Guid));
                    var openedFolder = (PageFolderDescriptor)view.GetPageContainer(folder.Guid);
                    Assert.Equal("Pump", openedFolder.PageContainers.Single().DisplayName);
                    var openedRule = view.GetPageContainersVisibilityConfiguration(openedFolder);
                    Assert.Equal(_running.Name, openedRule.ParameterDescriptor.Name);
                    Assert.IsType<BooleanDescriptor>(openedRule.ParameterDescriptor.DataTypeDescriptor);
                    // The rule's mapping of False to hidden is restored along with its parameter
                    // and boolean type.
                    Assert.False(openedRule.PageContainerVisibilityMappings[folder.Guid].ValueMap[bool.FalseString]);
                    Assert.IsType<TrendChartDescriptor>(view.Pages.GetPage(1).Children.Single());
                    Assert.Equal("Pump Version-2", view.ToolDeviceToSidSpecificationsMaps.Single().SidSpecifications.Single());
                    // The reopened view's services resolve ToolDocument to the reopened document.
                    Assert.Same(opened, view.GetService(typeof(ToolDocument)));
                }
            }
        }

        [Fact]
        public void AToolOfAnotherFormatOrOfANewerVersionIsRefused()
        {
            // A valid header of another format type is refused with its own message, before the
            // version is looked at.
            var other = Assert.Throws<FormatException>(() => ToolDocument.Open(Header(FormattedStream.FormatTypes.Settings, 27), "x", null, null));
            Assert.Equal("The file is not a tool file.", other.Message);
            // A tool header whose version is one past CurrentVersion is refused with a message
            // mentioning a newer version.
            var newer = Assert.Throws<FormatException>(() => ToolDocument.GetToolProperties("x.tool", Header(ToolDocument.FileFormatType, ToolDocument.CurrentVersion + 1)));
            Assert.Contains("newer", newer.Message);
        }

        [Fact]
        public void ABinaryToolOfVersion13OpensWithItsOldNumberFormatAndLimits()
        {
            var properties = new ToolProperties { ToolName = new LocalizedString("Old pump") };
            var page = new Page("Gauges");
            page.AddChild(new RoundGaugePanelDescriptor());
            var views = new[] { new OnlineView(new LocalizedString("Online View"), _view.ToolDeviceToSidSpecificationsMaps) };
            views[0].AddChild(page);

            var file = new MemoryStream();
            // The gzip stream leaves the underlying MemoryStream open so it can be rewound and
            // read once compression is flushed on dispose.
            using (var gzip = new GZipStream(file, CompressionMode.Compress, true))
            {
                new FormattedStream(file, gzip, ToolDocument.FileFormatType, 13);
                var selector = new SurrogateSelector();
                selector.AddSurrogate(typeof(RoundGaugePanelDescriptor), new StreamingContext(StreamingContextStates.All), new Version13RoundGauge());
                var formatter = new BinaryFormatter { SurrogateSelector = selector, Binder = new Version13Names() };
                // Writes the same three objects, in the same order, that this version 13 stream
                // carries: the tool properties, the online views and an empty array of settings
                // views.
                formatter.Serialize(gzip, properties);
                formatter.Serialize(gzip, views);
                formatter.Serialize(gzip, new Obtanix.ToolKit.Settings.SettingsView[0]);
            }
            file.Position = 0;

            // A LegacyUIDeserializer is supplied to turn the old binary descriptors into current
            // ones.
            using (var opened = ToolDocument.Open(file, "old", new LegacyUIDeserializer(), null))
            {
                Assert.Equal("Old pump", opened.ToolName.ToString());
                var gauge = (RoundGaugePanelDescriptor)opened.CurrentOnlineView.Pages.GetPage(0).Children.Single(child => child is RoundGaugePanelDescriptor);
                Assert.Equal(new NumberFormat(NumberFormat.NumberFormats.Fixed, 3), gauge.NumberFormat);
                Assert.Equal("Pressure", gauge.Identifier.ToString());
                Assert.Equal(new SerializablePoint(10, 20), gauge.Location);
                Assert.Equal(250, gauge.MaximumValue.ConstantValue);
                // The maximum limit is read as a constant value and is also one of the gauge's
                // children.
                Assert.Contains(gauge.MaximumValue, gauge.Children);
            }
        }

        [Fact]
        public void AnEnumRowReadWithoutAContextIsReadAsTheNewestFormat()
        {
            // Builds the field set by hand, with the names and types of the newest format,
            // including a null enumeration given its declared type.
            var info = new SerializationInfo(typeof(EnumRowDeserializer), new FormatterConverter());
            info.AddValue("Bounds", new SerializableBounds(1, 2, 30, 40));
            info.AddValue("_toolParameterName", new ToolParameterName("Motor.Mode"));
            info.AddValue("_updateContinuously", true);
            info.AddValue("VisibleControlType", EnumRowDeserializer.ControlType.ComboBox);
            info.AddValue("_isUnitsSetBySid", true);
            info.AddValue("_identifier", new LocalizedString("Mode"));
            info.AddValue("_units", new LocalizedString(""));
            info.AddValue("_enumeration", null, typeof(LocalizedEnumeration));

            // With no context passed, the reader falls back to the newest format, so bounds and
            // the units flag come through unchanged.
            var row = new EnumRowDeserializer(info, null, null);
            Assert.Equal(new SerializableBounds(1, 2, 30, 40), row.Bounds);
            Assert.True(row.IsUnitsSetBySid);
        }

        [Fact]
        public void ASealedToolOpensWithTheSidPackedInItAndFindsNoneWhenItWasLeftOut()
        {
            // A unique temporary folder is used for the files and is removed in finally even if an
            // assertion fails.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CoreTests-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                using (var sid = new PumpSid())
                {
                    var tool = new ToolDocument(sid.Document) { ToolName = new LocalizedString("Pump service") };
                    tool.CurrentOnlineView.PageContainers.AddPage(new Page("Overview"));
                    string toolPath = Path.Combine(folder, "pump.tool");
                    using (var file = File.Create(toolPath))
                    {
                        tool.SaveTo(toolPath, file);
                    }
                    string sealedPath = Path.Combine(folder, "pump.stool");
                    string unsealedSidPath = Path.Combine(folder, "nosid.stool");
                    using (var file = File.Create(sealedPath))
                    {
                        var sealedTool = new SealedToolDocument(file, tool);
                        sealedTool.AddSidFileName(((SidDocument)sid.Document).FilePath);
                        sealedTool.Save();
                    }
                    using (var file = File.Create(unsealedSidPath))
                    {
                        new SealedToolDocument(file, tool).Save();
                    }
                    var specifications = new[] { sid.Document.Specification };

                    using (var file = File.OpenRead(sealedPath))
                    {
                        Assert.Equal("Pump service", SealedToolDocument.GetToolProperties(file, null).ToolName.ToString());
                    }
                    using (var opened = SealedToolDocument.Open(sealedPath, "pump", null, null))
                    {
                        Assert.Equal("Overview", opened.ToolDocument.CurrentOnlineView.Pages.GetPage(0).DisplayName);
                        // Given the SID's own specification, exactly one packed SID is found
                        // compatible.
                        Assert.Equal("Pump Version-2", Assert.Single(opened.GetFirstCompatibleSidDocuments(specifications)).Specification);
                        // The identifier is built from the SID file's name without extension and
                        // the ".sid" suffix.
                        Assert.Equal("Pump Version-2", opened.GetSidDocument(new ApplicationIdentifier(Path.GetFileNameWithoutExtension(((SidDocument)sid.Document).FilePath), ".sid")).Specification);
                    }
                    using (var opened = SealedToolDocument.Open(unsealedSidPath, "pump", null, null))
                    {
                        Assert.Empty(opened.GetFirstCompatibleSidDocuments(specifications));
                        // Without a packed SID, no compatible document is found and the lookup
                        // returns null.
                        Assert.Null(opened.GetSidDocument(sid.Document.Identifier));
                    }
                    // A plain tool file is no sealed tool.
                    Assert.Throws<ArgumentException>(() => SealedToolDocument.Open(toolPath, "pump", null, null));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ASealedToolListsItsSidsBeforeItsToolIsRead()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CoreTests-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                using (var sid = new PumpSid())
                {
                    var tool = new ToolDocument(sid.Document);
                    string toolPath = Path.Combine(folder, "pump.tool");
                    using (var file = File.Create(toolPath))
                    {
                        tool.SaveTo(toolPath, file);
                    }
                    string sealedPath = Path.Combine(folder, "pump.stool");
                    using (var file = File.Create(sealedPath))
                    {
                        var sealedTool = new SealedToolDocument(file, tool);
                        sealedTool.AddSidFileName(((SidDocument)sid.Document).FilePath);
                        sealedTool.Save();
                    }
                    using (var opened = SealedToolDocument.Open(sealedPath, "pump", null, null))
                    {
                        // The packed SID's properties, including its specification, are listed
                        // from the sealed file.
                        Assert.Equal("Pump Version-2", Assert.Single(opened.GetSidFileProperties()).Specification);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
