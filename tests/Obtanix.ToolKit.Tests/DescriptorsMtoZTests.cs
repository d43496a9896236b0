/*
 * Checks trend chart logging and plotting, a data grid numeric row showing and writing a device
 * value, and JSON and binary round trips of a page set. The constructor installs a PumpContext as
 * the synchronization context, connects a test session and builds a ParameterDocument over it.
 * Tests drive asynchronous reads and writes by pumping until a condition holds. A shared registry
 * and polling provider are handed to data logs and view models, which get values only once the
 * registry receives the document. Dispose releases both and clears the context.
 */
using System;
using System.IO;
using System.Linq;
using Moq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Control descriptors M-Z and the data grid at run time: a trend chart plotting the values its
    /// data log logs, a data grid row showing and editing a device value, and a page of these
    /// descriptors written to JSON and read back.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class DescriptorsMtoZTests : IDisposable
    {
        private static readonly DeviceName Engine = new DeviceName("Engine");

        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
        private readonly TestSession _session;
        private readonly ParameterDocument _document;
        /// <summary>
        /// Logs and view models register here; they get parameter values only after
        /// ParametersAvailable hands it the document.
        /// </summary>
        private readonly ParameterDocumentUserRegistry _registry = new ParameterDocumentUserRegistry();
        /// <summary>
        /// Handed out through a factory lambda, so every user gets this same provider.
        /// </summary>
        private readonly ParameterPollingGroupProvider _polling = new ParameterPollingGroupProvider();
        private readonly Mock<IUserInteraction> _userInteraction = new Mock<IUserInteraction>();

        public DescriptorsMtoZTests()
        {
            SynchronizationContextProvider.Singleton.Context = _context;
            _session = new TestSession(_device, TestSid.Create());
            _session.Connect();
            _document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(Engine, _session.SidDocument), _session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
        }

        public void Dispose()
        {
            _registry.Dispose();
            _polling.Dispose();
            SynchronizationContextProvider.Singleton.Context = null;
        }

        private ToolParameterName Name(string parameter) => new ToolParameterName(Engine, new ParameterName(parameter));

        private ParameterDescriptor Descriptor(string parameter) => (ParameterDescriptor)_session.SidDocument.ParameterDescriptors[new ParameterName(parameter)];

        /// <summary>
        /// Adds a value log for the parameter to the chart's data log, then wraps it in a plot
        /// drawn from the chart's earliest start time on the left axis, using the chart's next
        /// color.
        /// </summary>
        private Plot AddPlot(TrendChartDescriptor chart, string parameter)
        {
            var log = chart.DataLog.AddParameterValueLog(new LocalizedString(parameter), Name(parameter), Descriptor(parameter), LocalizedEnumeration.NullLocalizedEnumeration);
            var plot = new Plot(chart.GetNextColor(), log, chart.EarliestOriginalStartTime, new NumberFormat(), true, false, Plot.VerticalAxisPosition.Left);
            chart.AddPlot(plot);
            return plot;
        }

        [Fact]
        public void TrendChartPlotsTheValuesItsDataLogLogsForAParameter()
        {
            var chart = new TrendChartDescriptor(new PlotLegendConfiguration());
            var speed = AddPlot(chart, "Speed");
            Assert.Same(speed, chart.Plots.Single());
            // A second plot for a parameter already plotted is expected to throw.
            Assert.Throws<InvalidOperationException>(() => AddPlot(chart, "Speed"));

            // Activate gives the log the registry and polling factory; enabling logging then puts
            // it in the InMemory state.
            chart.DataLog.Activate(_registry, () => _polling);
            chart.DataLog.LoggingEnabled = true;
            Assert.Equal(DataLogBase.LoggingState.InMemory, chart.DataLog.State);
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("7"));
            // Samples come only after the registry gets the document; the test pumps until 7
            // appears, then until the changed device value 9 does.
            _registry.ParametersAvailable(_document);
            Assert.True(_context.PumpUntil(() => speed.GetSamples(chart.DataLog).Any(sample => sample.Value == 7)));
            _device.Store(TestSid.SpeedAddress, TestSid.Int32, new TextValue("9"));
            Assert.True(_context.PumpUntil(() => speed.GetSamples(chart.DataLog).Any(sample => sample.Value == 9)));
            // With a default NumberFormat the last sample, 9, formats as "9".
            Assert.Equal("9", speed.FormatValue(speed.GetSamples(chart.DataLog).Last().Value));

            // A plot added while logging logs at once; a removed plot takes its log with it.
            _device.Store(TestSid.LimitAddress, TestSid.Int32, new TextValue("40"));
            // Added while logging is on; once the registry is given the document again, its log
            // collects 40.
            var limit = AddPlot(chart, "Limit");
            // GetNextColor gives the second plot a different color from the first.
            Assert.NotEqual(speed.Color, limit.Color);
            _registry.ParametersAvailable(_document);
            Assert.True(_context.PumpUntil(() => limit.GetSamples(chart.DataLog).Any(sample => sample.Value == 40)));
            // Removing the plot also removes its value log from the data log and unregisters it.
            chart.RemovePlot(limit);
            Assert.DoesNotContain(limit.ParameterValueLog, chart.DataLog.ParameterValueLogs);
            Assert.False(_registry.IsRegistered(limit.ParameterValueLog));

            // Disabling logging unregisters the remaining Speed log as well.
            chart.DataLog.LoggingEnabled = false;
            Assert.Equal(DataLogBase.LoggingState.NotLogging, chart.DataLog.State);
            Assert.False(_registry.IsRegistered(speed.ParameterValueLog));
        }

        [Fact]
        public void DataGridRowShowsTheDeviceValueAndWritesAnEditedOne()
        {
            _device.Store(TestSid.LimitAddress, TestSid.Int32, new TextValue("5"));
            var grid = new DataGridDescriptor(new DataGridColumnsConfiguration());
            var row = new DataGridNumericRowDescriptor(Name("Limit"), Descriptor("Limit"), null, "Limit", new NumberFormat(), null);
            grid.AddChild(row);
            Assert.Same(row, grid.Rows.Single());

            // The view model registers with the shared registry and shows the device value once
            // the document is available.
            using (var viewModel = new DataGridNumericRowDescriptorViewModel(row, 0, grid, _registry, null, () => _polling, null, _userInteraction.Object, false, true))
            {
                _registry.ParametersAvailable(_document);
                Assert.True(_context.PumpUntil(() => viewModel.Value == "5"));

                var editor = (NumericEditorViewModel)viewModel.ValueEditorViewModel;
                // Non-numeric text and a number past the parameter's range are refused; 42 is
                // accepted.
                Assert.False(editor.CanCommitValue("fast"));
                Assert.False(editor.CanCommitValue("99999999999"));
                Assert.True(editor.CanCommitValue("42"));
                // The write is asynchronous, so the test pumps until the device holds 42.
                editor.CommitValue("42");
                Assert.True(_context.PumpUntil(() => _device.Load(TestSid.LimitAddress, TestSid.Int32).ToString() == "42"));

                // Typed in place in the grid: a value the parameter refuses is not written.
                viewModel.Value = "fast";
                Assert.Contains("not a valid value", viewModel.Error);
                viewModel.Value = "17";
                Assert.True(_context.PumpUntil(() => _device.Load(TestSid.LimitAddress, TestSid.Int32).ToString() == "17"));
                // The shown value settles on the written 17.
                Assert.True(_context.PumpUntil(() => viewModel.Value == "17"));
            }
        }

        [Fact]
        public void PageOfTrendChartDataGridAndNavigationButtonReadsBackFromJsonAndBinary()
        {
            var view = new OnlineView(new LocalizedString("Main"), new ToolDeviceToSidSpecificationsMaps());
            var first = new Page("First");
            var second = new Page("Second");
            view.AddChild(first);
            view.AddChild(second);

            // Units are hidden so the read-back check proves the columns configuration itself
            // round-trips.
            var grid = new DataGridDescriptor(new DataGridColumnsConfiguration { UnitsVisible = false });
            grid.AddChild(new DataGridStringRowDescriptor(Name("Limit"), Descriptor("Limit"), null, "Limit", null) { GroupName = new LocalizedString("Limits") });
            first.AddChild(grid);
            var chart = new TrendChartDescriptor(new PlotLegendConfiguration()) { SampleRate = 250, FileName = "engine.log" };
            AddPlot(chart, "Speed").Label = new LocalizedString("Engine speed");
            first.AddChild(chart);
            var button = new NavigationButtonDescriptor { NavigationAction = PageNavigationAction.Page };
            // Binds the button to the first page's Guid within this view; a copy is expected to
            // hold a mapping keyed by the copied view.
            button.SetPageGuid(view, first.Guid);
            second.AddChild(button);

            // JSON, as a tool file holds a data grid.
            var serializer = JsonSerializationService.CreateJsonSerializer(new DefaultSerializationBinder());
            var text = new StringWriter();
            // Written and read as the base Node type; the test expects the concrete grid and
            // string row types back.
            serializer.Serialize(text, grid, typeof(Node));
            var readGrid = (DataGridDescriptor)serializer.Deserialize(new JsonTextReader(new StringReader(text.ToString())), typeof(Node));
            Assert.False(readGrid.ColumnsConfiguration.UnitsVisible);
            var readRow = Assert.IsType<DataGridStringRowDescriptor>(readGrid.Rows.Single());
            Assert.Equal("Limits", readRow.GroupName.DefaultText);

            // The binary form (copy and paste, older files): the plot still draws its log of the
            // copied data log, and the button still opens the first page of the copied view.
            var copy = view.DeepCopy<OnlineView>();
            var copiedChart = copy.Children.OfType<Page>().First().Children.OfType<TrendChartDescriptor>().Single();
            Assert.Equal(250, copiedChart.SampleRate);
            Assert.Equal("engine.log", copiedChart.FileName);
            var copiedPlot = copiedChart.Plots.Single();
            Assert.Equal("Engine speed", copiedPlot.Label.DefaultText);
            // Same instance: the copied plot points at the copied data log's own value log.
            Assert.Same(copiedPlot.ParameterValueLog, copiedChart.DataLog.ParameterValueLogs.Single());
            var copiedButton = copy.Children.OfType<Page>().Last().Children.OfType<NavigationButtonDescriptor>().Single();
            // The copied button's mapping, keyed by the copied view, resolves to the copied first
            // page.
            Assert.Same(copy.Children.OfType<Page>().First(), copy.GetPageContainer(copiedButton.ViewToPageGuidMappings[copy]));
        }
    }
}
