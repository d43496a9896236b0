/*
 * Puts an online page on a live XCP slave and checks the view models made for its controls against
 * the device's values. OpenPageOnDevice adds a Running boolean to the SID and builds a tool
 * document with one Motor page, its PagesViewModel and OnlinePageViewModel, over a mocked network
 * provider. It raises NetworkChanged, builds the device under the page's device name and waits
 * until the page's registry holds the device's document. Each test binds a trend log, numeric view
 * or LED to that registry and polling group provider, writes the slave's memory and polls with
 * Until for the new value.
 */
using System;
using System.Collections.Generic;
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
using Obtanix.ToolKit.Licensing;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKitWpf.ViewModels;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Controls of an online page of the application (009) on an XCP stand-in device, with the
    /// view models its presentation factory makes for them on the page's registry: a trend
    /// chart, "Add to trend" of a numeric view, an LED.
    /// </summary>
    public partial class CommunicationsTests
    {
        /// <summary>
        /// 0x11004, the 69636 that the Running data item added below is addressed at, four bytes
        /// after Speed.
        /// </summary>
        private const uint XcpRunning = XcpSpeed + 4;

        /// <summary>
        /// What OpenPageOnDevice set up, handed back to the test that asked for it.
        /// </summary>
        private sealed class OnlinePage
        {
            public XcpSlave.XcpSlave Slave;
            public ISidDocument Sid;
            public ToolDocument Tool;
            public PagesViewModel Pages;
            public OnlinePageViewModel Page;
            public ServiceContainer Services;
            public DeviceName Device;
        }

        /// <summary>
        /// A tool's online page, then the device connected on the network the application uses:
        /// the page's registry gets its document.
        /// </summary>
        private OnlinePage OpenPageOnDevice()
        {
            // The page's own service container, which a test can extend later, as the trend test
            // does with ITrendService.
            var page = new OnlinePage { Slave = StartXcpSlave(), Services = new ServiceContainer() };
            // Adds the one-byte boolean Running to the Cal namespace at the address of XcpRunning.
            FormattedFile.Write(Path.Combine(_sidFolder, "MyApp_1.0.sid"), XcpSidXml.Replace("</Namespace>",
                "<DataItem Name=\"Running\" Access=\"ReadWrite\"><Boolean Size=\"8\" /><CommunicationProperties XcpAddress=\"69636\" /></DataItem></Namespace>"));
            var network = TcpNetwork(typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory), page.Slave.Port);
            var store = new SidFileStore(null, new[] { _sidFolder });
            var networkProvider = new Mock<INetworkProvider>();
            networkProvider.SetupGet(provider => provider.Network).Returns(network);
            page.Services.AddService(typeof(INetworkProvider), networkProvider.Object);
            page.Services.AddService(typeof(ILicenseProvider), new WgcLicense());
            _loop.Run(() =>
            {
                page.Sid = store.GetSidDocument(new ApplicationIdentifier("MyApp_1.0", ".sid"));
                page.Tool = new ToolDocument(page.Sid);
                // The device name the online view gives for an empty name is the one the device is
                // mapped to below.
                page.Device = page.Tool.CurrentOnlineView.GetDeviceName(string.Empty);
                page.Tool.CurrentOnlineView.PageContainers.AddPage(new Page("Motor"));
                page.Pages = new PagesViewModel(page.Tool.CurrentOnlineView, page.Services, Mock.Of<IUserInteraction>(), false);
                page.Page = new OnlinePageViewModel(page.Pages, page.Services, Mock.Of<IUserInteraction>());
                // Hands the page the network before any device is on it, as happens when the
                // application's network changes.
                networkProvider.Raise(provider => provider.NetworkChanged += null, network);
            });
            var device = Build(network, true, builder =>
            {
                builder.RequestForSidDocument += session => builder.ContinueWithSidDocument(store.GetSidDocument(session.ApplicationId));
                builder.RequestToSelectDevice += n => builder.ContinueWithDevice(new DeviceBinding(n.Sessions[0], new ToolDeviceToSidSpecificationsMap(page.Device, n.Sessions[0].SidDocument)));
            });
            Assert.Null(device.Failure);
            // The document reaches the registry only some time after the build completes, so it is
            // polled for.
            Assert.True(Until(() => _loop.Run(() => page.Page.ParameterDocumentUserRegistry.AvailableDocuments.Any())));
            return page;
        }

        /// <summary>
        /// Polls the condition every 50 ms until it holds or Patience runs out. It then asks once
        /// more, so a condition met right at the deadline still counts, and that last answer is the
        /// result. Conditions here read view models through _loop.Run, on the thread they belong
        /// to.
        /// </summary>
        private static bool Until(Func<bool> condition)
        {
            var end = DateTime.Now + Patience;
            while (!condition() && DateTime.Now < end)
            {
                Task.Delay(50).Wait();
            }
            return condition();
        }

        [Fact]
        public void ATrendChartOnThePageLogsTheDeviceValuesIntoItsPlotsSeriesAndKeepsThemWhenShownAgain()
        {
            var page = OpenPageOnDevice();
            var speed = new ToolParameterName(page.Device, new ParameterName("Cal.Speed"));
            TrendChartDescriptor chart = null;
            TrendPlotViewModel plot = null;
            _loop.Run(() =>
            {
                chart = new TrendChartDescriptor(new PlotLegendConfiguration());
                page.Pages.CurrentPage.AddChild(chart);
                // The log reads Speed with the descriptor the SID holds for it.
                var log = chart.DataLog.AddParameterValueLog(new LocalizedString("Speed"), speed, page.Sid.ParameterDescriptors[speed.ParameterName] as ParameterDescriptor, null);
                chart.AddPlot(new Plot(chart.GetNextColor(), log, chart.EarliestOriginalStartTime, new NumberFormat(NumberFormat.NumberFormats.Fixed, 0), true, false, Plot.VerticalAxisPosition.Left));

                // Built on the page (the presentation factory activates its log on the page's
                // registry) and started, the chart's plot shows what the log logs.
                chart.DataLog.Activate(page.Page.ParameterDocumentUserRegistry, page.Page.PollingGroupProvider);
                chart.DataLog.LoggingEnabled = true;
                plot = new TrendPlotViewModel(chart.Plots.Single(), Guid.NewGuid(), chart.DataLog, () => true, null, TimeSpan.Zero);
            });

            page.Slave.Write(XcpSpeed, BitConverter.GetBytes((short)2020));
            // 2020 must appear in the plot's series once the log has polled the new device value.
            Assert.True(Until(() => _loop.Run(() => plot.DataSeries.YValues.Contains(2020))));

            // Built again when the page is shown again: the log goes on, with its samples.
            _loop.Run(() => chart.DataLog.Activate(page.Page.ParameterDocumentUserRegistry, page.Page.PollingGroupProvider));
            page.Slave.Write(XcpSpeed, BitConverter.GetBytes((short)-7));
            Assert.True(Until(() => _loop.Run(() => plot.DataSeries.YValues.Contains(-7))));
            Assert.Contains(2020, _loop.Run(() => chart.Plots.Single().GetSamples(chart.DataLog).Select(sample => sample.Value).ToList()));
        }

        [Fact]
        public void AddToTrendOfANumericViewHandsItsParameterToTheTrendService()
        {
            var page = OpenPageOnDevice();
            var speed = new ToolParameterName(page.Device, new ParameterName("Cal.Speed"));
            var trend = new Mock<ITrendService>();
            // Registered after the page was opened, in the same container the numeric view is
            // given.
            page.Services.AddService(typeof(ITrendService), trend.Object);
            _loop.Run(() =>
            {
                var numeric = new NumericViewViewModel(new NumericViewDescriptor(new LocalizedString("Speed"), speed, null, null),
                    page.Page.ParameterDocumentUserRegistry, page.Page.PollingGroupProvider, page.Services, Mock.Of<IUserInteraction>());
                // The view's "Add to Trend" menu item.
                numeric.AddToTrend();
            });
            // The trend service must get exactly one plot, for Speed, whose descriptor names the
            // same parameter, with null as the second argument.
            trend.Verify(service => service.AddToTrend(It.Is<IEnumerable<TrendServicePlotInfo>>(plots =>
                plots.Single().ToolParameterName.Equals(speed) && plots.Single().Descriptor.Name.Equals(speed.ParameterName)), null));
        }

        [Fact]
        public void AnLedOnThePageFollowsTheBooleanOnTheDevice()
        {
            var page = OpenPageOnDevice();
            var descriptor = new LedViewDescriptor(new LocalizedString("Running"), new ToolParameterName(page.Device, new ParameterName("Cal.Running")), null);
            var disconnected = new ColorRepresentations.SerializableColor(System.Drawing.Color.Gray);
            var led = _loop.Run(() => new LedViewModel(descriptor, disconnected, page.Page.ParameterDocumentUserRegistry, page.Page.PollingGroupProvider,
                page.Services, Mock.Of<IUserInteraction>()));
            // Before any write the LED shows the false color; each later write of 1 or 0 must
            // bring the matching color.
            Assert.True(Until(() => _loop.Run(() => led.LedColor == descriptor.FalseColor)));

            page.Slave.Write(XcpRunning, new byte[] { 1 });
            Assert.True(Until(() => _loop.Run(() => led.LedColor == descriptor.TrueColor)));
            page.Slave.Write(XcpRunning, new byte[] { 0 });
            Assert.True(Until(() => _loop.Run(() => led.LedColor == descriptor.FalseColor)));
        }
    }
}
