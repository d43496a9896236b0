using System;
using System.ComponentModel.Design;
using System.Linq;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.ToolValidation;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Cluster A: pages in folders shown by the value of a parameter and navigated, the home
    /// page, a tool saved and opened (JSON, legacy binary, sealed), a quick tool made from a SID.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class CoreTests : IDisposable
    {
        private const uint RunningAddress = 0x500;

        private readonly PumpContext _context = new PumpContext();
        private readonly TestDevice _device = new TestDevice();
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
            SynchronizationContextProvider.Singleton.Context = _context;
            _sid.ParameterDescriptors.Add(_running.Name, _running);
            _tool = new ToolDocument(_sid);
            _view = _tool.CurrentOnlineView;
            _deviceName = _view.GetDeviceName(string.Empty);
            _view.PageContainers.AddPage(_overview);
            _view.PageContainers.AddFolder(_service);
            _service.PageContainers.AddPage(_pump);
            _view.PageContainers.AddPage(_log);
        }

        public void Dispose()
        {
            _tool.Dispose();
            SynchronizationContextProvider.Singleton.Context = null;
        }

        private PagesViewModel Pages(bool designing = false)
        {
            return new PagesViewModel(_view, new ServiceContainer(), Mock.Of<IUserInteraction>(), designing);
        }

        private static string[] Names(PagesViewModel pages)
        {
            return pages.PageContainerViewModels.Select(item => item.Name).ToArray();
        }

        private ParameterDocument Document()
        {
            var session = new TestSession(_device, _sid);
            session.Connect();
            return new ParameterDocument(new ToolDeviceToSidSpecificationsMap(_deviceName, _sid), session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
        }

        [Fact]
        public void PagesInFoldersAreShownAndNavigatedByTheValueOfTheParameterThatControlsThem()
        {
            var rule = new PageContainersVisibilityConfiguration(_running, new ToolParameterName(_deviceName, _running.Name), _service);
            rule.PageContainerVisibilityMappings[_service.Guid].ValueMap[bool.FalseString] = false;
            _view.UpdatePageContainersVisibilityConfiguration(_service, rule);
            Assert.Same(rule, _view.GetPageContainersVisibilityConfiguration(_service));

            var pages = Pages();
            // No device yet: the rule's "value unavailable" entry shows the folder; next goes into it.
            Assert.Equal(new[] { "Overview", "Service", "Log" }, Names(pages));
            Assert.Equal("Pump", pages.PageContainerViewModels[1].Children.Single().Name);
            Assert.Same(_overview, pages.CurrentPage);
            pages.GotoNextPage();
            Assert.Same(_pump, pages.CurrentPage);
            Assert.Equal(new ToolGraph.IToolGraphNode[] { _service, _view }, pages.GetParentPageContainerStack(_pump).ToArray());

            // The device says the pump is not running: the folder goes, and with it the page shown.
            var document = Document();
            _device.Store(RunningAddress, _running.DataTypeDescriptor, new TextValue("False"));
            pages.ParameterDocumentAvailable(document);
            Assert.True(_context.PumpUntil(() => pages.PageContainerViewModels.Count == 2));
            Assert.Equal(new[] { "Overview", "Log" }, Names(pages));
            Assert.Same(_overview, pages.CurrentPage);
            pages.GotoNextPage();
            Assert.Same(_log, pages.CurrentPage);
            Assert.Null(pages.GetPage("Pump"));
            // The designer still shows every page.
            Assert.Same(_pump, Pages(designing: true).GetPage("Pump"));

            // Running again when the device comes back: the folder is back.
            pages.ParameterDocumentUnavailable(document);
            _device.Store(RunningAddress, _running.DataTypeDescriptor, new TextValue("True"));
            pages.ParameterDocumentAvailable(document);
            Assert.True(_context.PumpUntil(() => pages.PageContainerViewModels.Count == 3));
            pages.GotoPreviousPage();
            Assert.Same(_pump, pages.CurrentPage);
        }

        [Fact]
        public void TheHomePageIsShownFirstUnlessTheToolHidesIt()
        {
            _tool.IncludeHomePageInOnlineViews();
            var pages = Pages();
            Assert.Equal(new[] { "Home", "Overview", "Service", "Log" }, Names(pages));
            Assert.Same(_tool.ToolHomePage, pages.CurrentPage);

            _tool.HideHomePage = true;
            Assert.Equal(new[] { "Overview", "Service", "Log" }, Names(pages));
            Assert.Same(_overview, pages.CurrentPage);
        }

        [Fact]
        public void AVisibilityRuleOnAParameterTheSidLacksIsReportedWithItsFolder()
        {
            var missing = TestSid.Basic("Stopped", 0x600, new BooleanDescriptor(8));
            _view.UpdatePageContainersVisibilityConfiguration(_pump, new PageContainersVisibilityConfiguration(missing, new ToolParameterName(_deviceName, missing.Name), _pump));

            var result = Assert.Single(new ParameterNotFoundInSidToolValidationRule(_tool, true, true).Validate());
            Assert.Equal("Page 'Pump' Visibility Configuration parameter '" + new ToolParameterName(_deviceName, missing.Name) + "' not found in sid.", result.ValidationMessage);
            Assert.Equal("Service", result.GroupName);
            Assert.Equal("Online View", result.MainGroupName);
        }
    }
}
