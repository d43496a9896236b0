/*
 * Checks the application's services, each test with its own temporary folder that the constructor
 * creates and Dispose deletes with all its content. ApplicationProperties writes its file as
 * properties are set and reads it back in a new instance. The recent-files menu edits the
 * collection it is given in place, and the folder list asks for folders through IUserInteraction.
 * Page tests share CreateView's three pages, First, Page and Third. PagesViewModel moves through
 * and edits those pages, PageHistoryViewModel follows its current page, and an online page hands a
 * device's parameter document to the control registered for that device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using Moq;
using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.ToolKit.Mru;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// The application's services (properties file, recently used files, SID folders,
    /// page navigation and history).
    /// </summary>
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// A new GUID in compact form for each test instance, so each instance gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "toolkit-services-" + Guid.NewGuid().ToString("N"));

        public ServicesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ApplicationPropertiesAreSavedAndReadBackFromTheUserFolder()
        {
            // Created so that the folder exists when it is read back; once it is deleted the
            // default path is returned, as the end of the test shows.
            var settingsFolder = Directory.CreateDirectory(Path.Combine(_folder, "Settings")).FullName;
            var properties = new ApplicationProperties();
            // Both locations are the temporary folder, so the properties file and the SID cache
            // folder resolve under it.
            properties.Load(_folder, _folder);
            var changed = new List<string>();
            properties.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            var foldersChanged = 0;
            properties.SidFileDirectoriesChanged += () => foldersChanged++;

            // This one assignment raises SidFileDirectoriesChanged once.
            properties.SidFileDirectories = new List<string> { @"C:\Sids", @"D:\More Sids" };
            properties.SettingsFileDirectory = settingsFolder;
            properties.NavigationHistoryPanelWidth = 240;
            properties.UseFullParameterNameAsDefaultIdentifier = true;
            // A network's properties, stored under its name as the application's network properties store keeps them.
            properties.SetProperty("CAN 1", new CanNetwork.NetworkProperties(BaudRateMode.Baud_500KBit, ArbitrationBaudRateMode.AutoDetection, DataBaudRateMode.Baud_2MBit,
                new IProtocolProperties[] { new CanOpenProtocolProperties(TimeSpan.FromMilliseconds(750)) }));

            // The file exists without any explicit save call.
            Assert.True(File.Exists(Path.Combine(_folder, "Application.properties")));
            Assert.Equal(1, foldersChanged);
            // The settings folder change is reported under the name SettingsFilePath.
            Assert.Contains(ApplicationProperties.SettingsFilePath, changed);

            var reloaded = new ApplicationProperties();
            reloaded.Load(_folder, _folder);
            Assert.Equal(new[] { @"C:\Sids", @"D:\More Sids" }, reloaded.SidFileDirectories);
            Assert.Equal(settingsFolder, reloaded.SettingsFileDirectory);
            Assert.Equal(240, reloaded.NavigationHistoryPanelWidth);
            Assert.True(reloaded.UseFullParameterNameAsDefaultIdentifier);
            // Never set, yet derived from the folder given to Load.
            Assert.Equal(Path.Combine(_folder, "SidFileCache"), reloaded.SidFileCacheDirectory);
            // The network's properties come back under their key, as the concrete CAN type, with
            // the baud rate they were saved with.
            Assert.Equal(BaudRateMode.Baud_500KBit, Assert.IsType<CanNetwork.NetworkProperties>(reloaded.GetNetworkProperties()["CAN 1"]).CurrentBaudRate);

            // A folder deleted since it was saved is not offered again.
            Directory.Delete(settingsFolder);
            // The folder existed at load time, so it is checked when read: once it is deleted,
            // DefaultFilePath is returned instead.
            Assert.Equal(ApplicationProperties.DefaultFilePath, reloaded.SettingsFileDirectory);
        }

        [Fact]
        public void AddingARecentFileMovesItFirstAndKeepsTheNewestUpToTheCount()
        {
            var stored = new ObservableCollection<string> { "A.wtool", "B.wtool", "C.wtool" };
            // The menu edits stored directly and keeps at most 3 entries.
            var menu = new MruMenuViewModel<ToolFileMruItem>(stored, 3, new ServiceContainer());

            // A file that is already listed moves to the front instead of being added twice.
            menu.AddFile("B.wtool");
            Assert.Equal(new[] { "B.wtool", "A.wtool", "C.wtool" }, stored);

            // A new file goes first and the oldest, C.wtool, drops out, which keeps the count at
            // 3.
            menu.AddFile(Path.Combine("tools", "D.wtool"));
            Assert.Equal(new[] { Path.Combine("tools", "D.wtool"), "B.wtool", "A.wtool" }, stored);
            // Entries show the file name without its folder.
            Assert.Equal(new[] { "D.wtool", "B.wtool", "A.wtool" }, menu.Items.Select(item => item.ToString()));
            Assert.IsType<ToolFileMruItem>(menu.Items.First());

            // Hiding the entries forgets none of them; the next file shows them again.
            menu.DisplayableCount = 0;
            Assert.Empty(menu.Items);
            Assert.Equal(3, stored.Count);
            // A.wtool moves first, ahead of D and B; FileName, like ToString, has no folder.
            menu.AddFile("A.wtool");
            Assert.Equal(new[] { "A.wtool", "D.wtool", "B.wtool" }, menu.Items.Select(item => item.FileName));
        }

        [Fact]
        public void FoldersAreAddedFromTheFolderPromptWithoutDuplicatesAndOneAlwaysStays()
        {
            var userInteraction = new Mock<IUserInteraction>();
            var folders = new FoldersViewModel(new ServiceContainer())
            {
                Directories = new ObservableCollection<string> { @"C:\Sids" }
            };
            folders.SetUserInteraction(userInteraction.Object);
            // Delete is not allowed while only one folder is listed.
            Assert.False(folders.CanDelete());

            string path = @"D:\Sids";
            // Moq hands back D:\Sids through the out parameter and returns true, as if the user
            // had chosen that folder.
            userInteraction.Setup(ui => ui.PromptForFolderPath(out path, It.IsAny<string>())).Returns(true);
            folders.Add();
            // The second add of the same folder is dropped as a duplicate.
            folders.Add();
            Assert.Equal(new[] { @"C:\Sids", @"D:\Sids" }, folders.Directories);
            // The added folder becomes the selection, which MoveUp and Delete act on.
            Assert.Equal(@"D:\Sids", folders.SelectedDirectory);

            Assert.True(folders.CanMoveUp());
            folders.MoveUp();
            Assert.Equal(new[] { @"D:\Sids", @"C:\Sids" }, folders.Directories);

            // A cancelled prompt adds nothing.
            string none = null;
            userInteraction.Setup(ui => ui.PromptForFolderPath(out none, It.IsAny<string>())).Returns(false);
            folders.Add();
            Assert.Equal(2, folders.Directories.Count);

            // Deletes the selected D:\Sids and selects the remaining folder.
            folders.Delete();
            Assert.Equal(new[] { @"C:\Sids" }, folders.Directories);
            Assert.Equal(@"C:\Sids", folders.SelectedDirectory);
        }

        [Fact]
        public void PagesAreNavigatedAddedMovedAndDeletedDownToTheMinimum()
        {
            var view = CreateView(out var first, out var second, out var third);
            // The last argument is the page count at which deletion stops in this test: two pages.
            var pages = new PagesViewModel(view, new ServiceContainer(), Mock.Of<IUserInteraction>(), false, 2);
            var shown = new List<Page>();
            // Subscribed after construction, so First, which is current from the start, is not
            // recorded.
            pages.CurrentPageChanged += shown.Add;

            Assert.Same(first, pages.CurrentPage);
            Assert.False(pages.CanGotoPreviousPage());
            pages.GotoNextPage();
            pages.GotoNextPage();
            Assert.Same(third, pages.CurrentPage);
            Assert.False(pages.CanGotoNextPage());
            pages.GotoPreviousPage();
            Assert.Equal(new[] { second, third, second }, shown);

            // Trend is not in use, so the name comes back unchanged.
            var trend = new Page(pages.GetUniquePageContainerName("Trend"));
            // Inserted after the current page, Page, and made current.
            pages.InsertPageAfter(trend);
            Assert.Same(trend, pages.CurrentPage);
            Assert.Equal(new[] { first, second, trend, third }, view.Children.OfType<Page>());
            // The second page already uses Page, so the name gets a suffix: Page 2.
            Assert.Equal("Page 2", pages.GetUniquePageContainerName("Page"));

            pages.MovePageUp();
            Assert.Equal(new[] { first, trend, second, third }, view.Children.OfType<Page>());
            Assert.Same(trend, pages.GetPage(trend.Guid));
            Assert.Equal(new[] { "First", "Trend", "Page", "Third" }, pages.PageContainerViewModels.Select(item => item.Name));

            // Deleting makes the page that followed the deleted one current: Page after Trend,
            // then Third after Page.
            pages.DeleteCurrentPage();
            Assert.Same(second, pages.CurrentPage);
            Assert.False(pages.IsPageAvailable(trend.Guid));
            pages.DeleteCurrentPage();
            Assert.Same(third, pages.CurrentPage);
            // Two pages are left, the minimum, so the third delete changes nothing.
            Assert.False(pages.CanDeleteCurrentPage());
            pages.DeleteCurrentPage();
            Assert.Equal(new[] { first, third }, view.Children.OfType<Page>());
        }

        [Fact]
        public void PageHistoryGoesBackAndForwardAndANewVisitDropsTheForwardPages()
        {
            var view = CreateView(out var first, out var second, out var third);
            var pages = new PagesViewModel(view, new ServiceContainer(), Mock.Of<IUserInteraction>(), false);
            // From here on the history follows the pages' current page.
            var history = new PageHistoryViewModel(new ServiceContainer(), pages);

            Assert.False(history.CanNavigateBackwards());
            pages.GotoNextPage();
            pages.GotoNextPage();

            history.NavigateBackwards();
            Assert.Same(second, pages.CurrentPage);
            history.NavigateBackwards();
            Assert.Same(first, pages.CurrentPage);
            Assert.False(history.CanNavigateBackwards());
            history.NavigateForwards();
            Assert.Same(second, pages.CurrentPage);
            Assert.True(history.CanNavigateForwards());

            // Setting the page directly counts as a new visit after Page. Third, still ahead in
            // the history, is dropped, so going back leads to Page and then First.
            pages.CurrentPage = first;
            Assert.False(history.CanNavigateForwards());
            history.NavigateBackwards();
            Assert.Same(second, pages.CurrentPage);
            history.NavigateBackwards();
            Assert.Same(first, pages.CurrentPage);
        }

        [Fact]
        public void PageHistorySkipsDeletedPages()
        {
            var view = CreateView(out var first, out var second, out var third);
            var pages = new PagesViewModel(view, new ServiceContainer(), Mock.Of<IUserInteraction>(), false);
            var history = new PageHistoryViewModel(new ServiceContainer(), pages);
            pages.GotoNextPage();
            pages.GotoNextPage();
            // Visits First, Page and Third, then Page again, which is current when it is deleted.
            pages.CurrentPage = second;

            // Third follows the deleted page and becomes current.
            pages.DeleteCurrentPage();
            Assert.Same(third, pages.CurrentPage);

            // Going back passes over the deleted page and lands on First, the oldest entry left.
            history.NavigateBackwards();
            Assert.Same(first, pages.CurrentPage);
            Assert.False(history.CanNavigateBackwards());
            history.NavigateForwards();
            Assert.Same(third, pages.CurrentPage);
        }

        [Fact]
        public void TheShownPageGetsTheDocumentOfADeviceOfTheNetworkAndDropsItWithTheNetwork()
        {
            var engine = new DeviceName("Engine");
            var session = new TestSession(new TestDevice(), TestSid.Create());
            // A parameter document for the device named Engine, built on a session to a test
            // device.
            var document = new ParameterDocument(new ToolDeviceToSidSpecificationsMap(engine, session.SidDocument), session, new TestParameterBuilder(), null, NullChangeStatus.SINGLETON);
            var builder = new Mock<IParameterDocumentBuilder>();
            // The cache asks this builder for the device's document and gets the one above for
            // this session with any map.
            builder.Setup(b => b.CreateParameterDocument(session, It.IsAny<ToolDeviceToSidSpecificationsMap>())).Returns(document);
            var polling = new Mock<IParameterPollingGroupProvider>();
            var network = new Mock<INetwork>();
            network.Setup(n => n.CreatePollingGroupProvider()).Returns(polling.Object);
            var networkProvider = new Mock<INetworkProvider>();
            var services = new ServiceContainer();
            services.AddService(typeof(INetworkProvider), networkProvider.Object);

            var pages = new PagesViewModel(CreateView(out _, out _, out _), services, Mock.Of<IUserInteraction>(), false);
            var page = new OnlinePageViewModel(pages, services, Mock.Of<IUserInteraction>());
            var control = new Mock<IParameterDocumentUser>();
            control.SetupGet(c => c.DeviceName).Returns(engine);
            // The control asks for Engine's parameters and is given the page's polling group
            // provider.
            page.ParameterDocumentUserRegistry.RegisterParameterDocumentUser(control.Object, page.PollingGroupProvider);

            // The network appears first, then its device; after the session connects, the control
            // has the document.
            networkProvider.Raise(p => p.NetworkChanged += null, network.Object);
            var device = new Device(session, new ParameterDocumentCache(builder.Object));
            network.Raise(n => n.DeviceCreated += null, device);
            session.Connect();
            // Called once, with the document and the polling provider that the network created.
            control.Verify(c => c.ParametersAvailable(document, polling.Object), Times.Once());

            // Another network: the document leaves the page and the old polling groups go.
            networkProvider.Raise(p => p.NetworkChanged += null, (INetwork)null);
            control.Verify(c => c.ParametersUnavailable(It.IsAny<IParameterPollingGroupProvider>()), Times.Once());
            polling.Verify(p => p.Dispose(), Times.Once());
            // With no network, the page falls back to the shared null provider.
            Assert.Same(NullParameterPollingGroupProvider.Singleton, page.PollingGroupProvider());
            page.Dispose();
        }

        /// <summary>
        /// Three pages; the second is named Page, so asking for a unique Page name must add a
        /// suffix.
        /// </summary>
        private static OnlineView CreateView(out Page first, out Page second, out Page third)
        {
            var view = new OnlineView(new LocalizedString("View"), null);
            first = new Page("First");
            second = new Page("Page");
            third = new Page("Third");
            view.AddChild(first);
            view.AddChild(second);
            view.AddChild(third);
            return view;
        }
    }
}
