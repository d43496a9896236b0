/*
 * Checks the event status control, bar chart, enumeration view, tool save/open/copy and data
 * logging state against a connected test session. The constructor installs a PumpContext as the
 * shared synchronization context, which Dispose clears again. Asynchronous parameter updates
 * therefore run only when a test calls PumpUntil with a condition and asserts its result. Before
 * the session connects, the constructor adds an enumerated Mode parameter to the test SID. This
 * lets both the descriptors and the ParameterDocument built afterwards resolve it. Helpers build
 * Engine tool parameter names and fetch descriptors from the session's SID document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The remaining document types: an event status control listing a device's events, a bar
    /// chart built from a parameter and edited, an enumeration view exporting the name of a
    /// value, a tool holding these types saved and opened again, and the tool's data logging state.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class DescriptorsEventBarEnumerationTests : IDisposable
    {
        /// <summary>
        /// Device name shared by every ToolParameterName made by Name and by the document's
        /// specification map, so those names resolve through the document.
        /// </summary>
        private static readonly DeviceName Engine = new DeviceName("Engine");
        /// <summary>
        /// The enumeration test stores Mode's raw value at this address.
        /// </summary>
        private const uint ModeAddress = 0x120;

        /// <summary>
        /// Receives posted work; tests pump it until a condition holds and assert the result.
        /// </summary>
        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        private readonly TestSession _session;
        private readonly ParameterDocument _document;

        public DescriptorsEventBarEnumerationTests()
        {
            // Set before the session and document are created so any work they post reaches this
            // test's pump.
            SynchronizationContextProvider.Singleton.Context = _context;
            var sid = TestSid.Create();
            // Added before Connect so the session's SID document already holds Mode; its elements
            // are expected to read Start, Stop, Alarm.
            var mode = TestSid.Basic("Mode", ModeAddress, new EnumeratedIntegerDescriptor(32, TestSid.Inputs, true));
            sid.ParameterDescriptors.Add(mode.Name, mode);
            _session = new TestSession(_device, sid);
            _session.Connect();
            // Maps Engine to the session's SID document, so names from Name resolve to the same
            // descriptors the tests read.
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(Engine, _session.SidDocument), _session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
        }

        public void Dispose()
        {
            // Cleared so the singleton does not keep this test's pump for the next test in the
            // collection.
            SynchronizationContextProvider.Singleton.Context = null;
        }

        private ToolParameterName Name(string parameter) => new ToolParameterName(Engine, new ParameterName(parameter));

        /// <summary>
        /// Casts the SID entry to ParameterDescriptor, the type the bar, chart and enumeration view
        /// constructors take.
        /// </summary>
        private ParameterDescriptor Descriptor(string parameter) => (ParameterDescriptor)_session.SidDocument.ParameterDescriptors[new ParameterName(parameter)];

        /// <summary>
        /// The test SID's Alarms list; the tests expect attributes Id, Count and Text, one event
        /// with id 7, and commands Acknowledge and ClearAll.
        /// </summary>
        private EventStatusDescriptor Alarms => (EventStatusDescriptor)_session.SidDocument.EventStatusDescriptors[new ParameterName("Alarms")];

        [Fact]
        public void EventStatusControlListsTheDevicesEventsThroughAParameterDocument()
        {
            // Built from the descriptor alone: one column per attribute, the last a constant
            // string column, one help entry per event, and text for each command.
            var control = new EventStatusControlDescriptor(Name("Alarms"), Alarms);
            Assert.Equal(new[] { "Id", "Count", "Text" }, control.Columns.Select(column => column.Name));
            Assert.IsType<EventStatusConstantStringColumn>(control.Columns.Last());
            Assert.Equal(new[] { 7 }, control.EventHelpDescriptors.Select(help => help.EventId));
            Assert.Equal(new[] { "Acknowledge", "ClearAll" }, Alarms.Commands.Select(command => control.GetCommandText(command).DefaultText));

            // Queues one event on the device: id 7 with count 3.
            _device.Events.Add(new[] { new TextValue("7"), new TextValue("3") });
            var alarms = _document.GetEventStatusParameter(control.ParameterName);
            IStructure[] events = null;
            // The report arrives only through the pump after UpdateValue, so the handler stores it
            // and the test waits for it.
            alarms.StatusChanged += reported => events = reported;
            alarms.UpdateValue();
            Assert.True(_context.PumpUntil(() => events != null));
            // Each event becomes a row by asking every column to extract its value; event 7 yields
            // 7, 3 and its constant text Overspeed.
            var rows = events.Select(e => control.Columns.Select(column => column.ExtractValue(alarms, e).Value.ToString()).ToArray()).ToList();
            Assert.Equal(new[] { "7", "3", "Overspeed" }, rows.Single());

            // A column moves among the columns only; the event help stays after them.
            var text = control.Columns.Last();
            // Text is the last column, so moving it down is refused, while moving it up swaps it
            // with Count.
            Assert.False(control.CanMoveChildDown(text));
            control.MoveChildUp(text);
            Assert.Equal(new[] { "Id", "Text", "Count" }, control.Columns.Select(column => column.Name));

            // A new description of the list keeps the columns of the attributes that remain.
            text.HeaderText = new LocalizedString("Description");
            // The same list without Count, placed in a fresh SID under the same Engine device
            // name.
            var reduced = new EventStatusDescriptor(Alarms.Name, Alarms.Attributes.Where(a => a.Name != "Count").ToList(), Alarms.Events, Alarms.Commands);
            var maps = new ToolDeviceToSidSpecificationsMaps();
            var sid = TestSid.Create();
            sid.EventStatusDescriptors[reduced.Name] = reduced;
            maps.Add(new ToolDeviceToSidSpecificationsMap(Engine, sid));
            // The control drops the Count column but keeps the Text column object itself, so the
            // header edit made above survives.
            control.SpecificationChanged(maps, null);
            Assert.Equal(new[] { "Id", "Text" }, control.Columns.Select(column => column.Name));
            Assert.Same(text, control.Columns.Last());
            Assert.Equal("Description", text.HeaderText.DefaultText);
        }

        [Fact]
        public void TheEventListIsExportedAsTheControlShowsItToTheWebPageChosen()
        {
            // A unique temp name keeps runs apart; the mocked prompt returns it as the page the
            // user chose.
            string page = Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid().ToString("N") + ".htm");
            var userInteraction = new Mock<IUserInteraction>();
            userInteraction.Setup(ui => ui.PromptForEventExportFileName()).Returns(page);
            _device.Events.Add(new[] { new TextValue("7"), new TextValue("3") });
            var registry = new ParameterDocumentUserRegistry();
            var polling = new ParameterPollingGroupProvider();
            using (var viewModel = new EventStatusViewModel(new EventStatusControlDescriptor(Name("Alarms"), Alarms), registry, () => polling,
                new System.ComponentModel.Design.ServiceContainer(), userInteraction.Object))
            {
                // The view model reads nothing until the registry is given the document; the event
                // list then fills asynchronously, so the test pumps until exactly one row shows.
                registry.ParametersAvailable(_document);
                Assert.True(_context.PumpUntil(() => viewModel.Events.Count == 1));
                // Called inside the using block, before the view model is disposed.
                viewModel.Export();
            }

            // Whitespace between tags is collapsed so the assertions match the markup whatever its
            // indentation.
            string html = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(page), @">\s+<", "><");
            File.Delete(page);
            // Expected layout: a header table naming the parameter, then column headers and one
            // row per event, numeric cells right-aligned and the text cell not.
            Assert.Contains("<h1>Alarms</h1><table><tr><td class=\"HeaderText\">Parameter</td><td class=\"HeaderText\">Alarms</td>", html);
            Assert.Contains("<tr><td class=\"EventStatusHeader\">Id</td><td class=\"EventStatusHeader\">Count</td><td class=\"EventStatusHeader\">Text</td></tr>"
                + "<tr><td class=\"EventStatusLightRAlignCell\">7</td><td class=\"EventStatusLightRAlignCell\">3</td><td class=\"EventStatusLightCell\">Overspeed</td></tr>", html);
        }

        [Fact]
        public void BarChartTakesItsLimitsFromTheParameterAndKeepsItsBarsInOrder()
        {
            // Pressure gets a constant minimum of -10 and a maximum taken from the Limit
            // parameter.
            var pressure = TestSid.Basic("Pressure", 0x130, TestSid.Int32);
            pressure.Minimum = new RangeLimitDescriptor(true, new TextValue("-10"));
            pressure.Maximum = new RangeLimitDescriptor(true, null, new ParameterName("Limit"));
            pressure.Units = "bar";
            var chart = new BarChartDescriptor(new LocalizedString("Pressure"), Name("Pressure"), pressure, null);
            // The chart takes a constant low value, a parameter-bound high value, the units as
            // axis title and one bar for the parameter itself.
            Assert.Equal(-10, chart.LowValue.ConstantValue);
            Assert.Equal(new ParameterName("Limit"), chart.HighValue.ParameterName);
            Assert.Equal("bar", chart.GridAxisTitle.DefaultText);
            Assert.Equal("Pressure", chart.Bars.Single().Label.DefaultText);

            // Parameters dropped on the chart become bars; thresholds and lines have their own lists.
            var changes = new List<string>();
            // Records each change action so the test can tell which additions touched the bar
            // list.
            chart.Bars.CollectionChanged += (sender, e) => changes.Add(e.Action.ToString());
            var speed = new Bar(Name("Speed"), Descriptor("Speed"), null, "Speed");
            // AddChild sorts children by type: the bar joins Bars, the threshold Thresholds and
            // the reference line ReferenceLines.
            chart.AddChild(speed);
            chart.AddChild(new Threshold("High", Threshold.ThresholdDisplayType.ThresholdLine) { ConstantValue = 80 });
            chart.AddChild(new Tool.ReferenceLine.ReferenceLine(50));
            Assert.Equal(new[] { "Pressure", "Speed" }, chart.Bars.Select(bar => bar.Label.DefaultText));
            Assert.Equal(80, chart.Thresholds.Single().ConstantValue);
            Assert.Single(chart.ReferenceLines);

            // A bar moves among the bars only; the list follows the children's order.
            Assert.False(chart.CanMoveChildDown(speed));
            // Speed is the last bar and the threshold and line after it don't count, so down is
            // refused but up swaps it with Pressure.
            chart.MoveChildUp(speed);
            Assert.Equal(new[] { "Speed", "Pressure" }, chart.Bars.Select(bar => bar.Label.DefaultText));
            // Only the bar's addition and the move changed Bars; adding the threshold and the line
            // did not.
            Assert.Equal(new[] { "Add", "Move" }, changes);
            chart.RemoveChild(speed);
            Assert.Equal("Pressure", chart.Bars.Single().Label.DefaultText);
            // A page cannot be placed under a chart.
            Assert.False(chart.CanParent(new Page("Page")));
        }

        [Fact]
        public void EnumerationViewExportsTheNameOfTheParametersValue()
        {
            // Raw value 2; the export is expected to render it as the element name Stop, not the
            // number.
            _device.Store(ModeAddress, TestSid.Int32, new TextValue("2"));
            var view = new EnumerationViewDescriptor(new LocalizedString("Mode"), Name("Mode"), Descriptor("Mode")) { ReadOnly = true };
            Assert.Equal(new[] { "Start", "Stop", "Alarm" }, view.Enumeration.Elements.Select(element => element.DefaultText));
            var parameter = _document.Parameter(new ParameterName("Mode"));
            parameter.UpdateValue();
            Assert.True(_context.PumpUntil(() => parameter.IsValued));

            var formatter = new Mock<IExportFormatter>();
            // The formatter is expected to get a basic parameter whose name ends with Mode, the
            // element name as value and an empty units string.
            view.Export(_document, new ParameterName("Engine"), formatter.Object, System.Globalization.CultureInfo.InvariantCulture);
            formatter.Verify(f => f.RenderBasicParameter(It.Is<ParameterName>(name => name.DisplayName.EndsWith("Mode")), "Stop", string.Empty));
        }

        [Fact]
        public void ToolWithTheseTypesIsSavedAndOpenedAndCopied()
        {
            using (var tool = new ToolDocument(_session.SidDocument))
            {
                // Page 0 of the current online view, read back below with GetPage(0).
                var page = tool.CurrentOnlineView.Pages.InsertNewPageAt(0);
                var panel = new BufferedEditingViewDescriptor { Title = new LocalizedString("Setup") };
                panel.AddChild(new EnumerationViewDescriptor(new LocalizedString("Mode"), Name("Mode"), Descriptor("Mode")));
                // A buffered editing panel refuses another panel as child.
                Assert.False(panel.CanParent(new BufferedEditingViewDescriptor()));
                page.AddChild(panel);
                var chart = new BarChartDescriptor(new LocalizedString("Speed"), Name("Speed"), Descriptor("Speed"), null) { Orientation = ChartOrientation.Horizontal };
                chart.AddChild(new Threshold("High", Threshold.ThresholdDisplayType.ThresholdLine) { ConstantValue = 80 });
                page.AddChild(chart);
                page.AddChild(new EventStatusControlDescriptor(Name("Alarms"), Alarms) { LockedColumnCount = 1 });

                // The tool file (JSON), and the binary form of copy and paste and of older files.
                var file = new MemoryStream();
                // SaveTo writes the JSON tool file into the stream, and Open reads a new document
                // from a copy of its bytes.
                tool.SaveTo("engine.tool", file);
                using (var opened = ToolDocument.Open(new MemoryStream(file.ToArray()), "engine", null, null))
                {
                    // DeepCopy uses the binary form; the reopened page and the copy must pass the
                    // same checks.
                    var copy = page.DeepCopy<Page>();
                    foreach (var readPage in new[] { opened.CurrentOnlineView.Pages.GetPage(0), copy })
                    {
                        var readPanel = readPage.Children.OfType<BufferedEditingViewDescriptor>().Single();
                        Assert.Equal("Setup", readPanel.Title.DefaultText);
                        // A help information child is expected on the panel and on the chart
                        // although none was added.
                        Assert.Single(readPanel.Children.OfType<HelpInformationDescriptor>());
                        var readView = readPanel.Controls.OfType<EnumerationViewDescriptor>().Single();
                        Assert.Equal(new[] { "Start", "Stop", "Alarm" }, readView.Enumeration.Elements.Select(element => element.DefaultText));
                        Assert.NotNull(readView.HelpInformation);

                        var readChart = readPage.Children.OfType<BarChartDescriptor>().Single();
                        Assert.Equal(ChartOrientation.Horizontal, readChart.Orientation);
                        Assert.Equal("Speed", readChart.Bars.Single().Label.DefaultText);
                        Assert.Equal(80, readChart.Thresholds.Single().ConstantValue);
                        // The low value is one of the chart's children, so it travels with them;
                        // the high value reads back as the constant 100.
                        Assert.Contains(readChart.LowValue, readChart.Children);
                        Assert.Equal(100, readChart.HighValue.ConstantValue);
                        Assert.Single(readChart.Children.OfType<HelpInformationDescriptor>());

                        var readControl = readPage.Children.OfType<EventStatusControlDescriptor>().Single();
                        Assert.Equal(1u, readControl.LockedColumnCount);
                        Assert.Equal(new[] { "Id", "Count", "Text" }, readControl.Columns.Select(column => column.Name));
                        // The buttons are expected to carry the Alarms command texts.
                        Assert.Equal(new[] { "Acknowledge", "ClearAll" }, readControl.CommandButtons.Select(button => button.DefaultText));
                        Assert.Equal(new[] { 7 }, readControl.EventHelpDescriptors.Select(help => help.EventId));
                    }
                }
            }
        }

        [Fact]
        public void TheToolsDataLoggingStateFollowsItsTrendChartsLogs()
        {
            var states = new List<DataLogBase.LoggingState>();
            using (var tool = new ToolDocument(_session.SidDocument))
            using (var provider = new DataLogProvider(tool, states.Add))
            {
                var page = tool.CurrentOnlineView.Pages.InsertNewPageAt(0);
                var first = new TrendChartDescriptor(new PlotLegendConfiguration());
                var second = new TrendChartDescriptor(new PlotLegendConfiguration());
                page.AddChild(first);
                page.AddChild(second);
                Assert.Equal(DataLogBase.LoggingState.NotLogging, provider.LoggingState);

                // Enabling the first log moves the state to InMemory, and enabling the second and
                // disabling the first keep it there with nothing reported. Only disabling the last
                // log returns it to NotLogging, so exactly two changes are recorded.
                first.DataLog.LoggingEnabled = true;
                second.DataLog.LoggingEnabled = true;
                first.DataLog.LoggingEnabled = false;
                Assert.Equal(DataLogBase.LoggingState.InMemory, provider.LoggingState);
                second.DataLog.LoggingEnabled = false;
                Assert.Equal(new[] { DataLogBase.LoggingState.InMemory, DataLogBase.LoggingState.NotLogging }, states.ToArray());

                // A data log made for a new chart counts before the chart is placed.
                provider.CreateDataLog().LoggingEnabled = true;
                Assert.Equal(DataLogBase.LoggingState.InMemory, provider.LoggingState);
            }
        }
    }
}
