/*
 * Tests of the tool graph as the designer drives it through its view models and documents. Each
 * test builds its own graph from OnlineView, Page, ToolDocument and device maps, then calls the
 * member under test and checks the resulting order, names, bindings or events. The behaviours
 * covered are switching the page a container view model follows, naming and placing new page
 * containers, undoing and redoing an add, rebinding components to a device's new default SID,
 * adding and removing devices, importing views from a saved tool file, sharing a page folder, and
 * assigning SID files to an opened tool. Tests built on PumpSid hold it and the tool in using
 * blocks so both are disposed, and tests that write to disk use a unique temporary path and delete
 * it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Text;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.LegacyUISerialization;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// What the WPF designer (009) needs of the tool graph: the page shown as the container its view
    /// and the page designer follow, new pages and folders from the tool tree, and an add recorded
    /// without a position put back where it stood.
    /// </summary>
    public class DesignerTests
    {
        /// <summary>
        /// Page view model whose polling group provider is the shared
        /// NullParameterPollingGroupProvider instance, so a container can be built from a bare
        /// PagesViewModel without a polling setup.
        /// </summary>
        private sealed class TestPageViewModel : PageViewModel
        {
            public TestPageViewModel(PagesViewModel pagesViewModel)
                : base(pagesViewModel, new ServiceContainer(), Mock.Of<IUserInteraction>())
            {
            }

            protected override IParameterPollingGroupProvider CreatePollingGroupProvider()
            {
                return NullParameterPollingGroupProvider.Singleton;
            }
        }

        [Fact]
        public void ThePageViewFollowsTheControlsOfThePageShown()
        {
            var view = new OnlineView(new LocalizedString("Main"), new ToolDeviceToSidSpecificationsMaps());
            var first = new Page("First");
            var second = new Page("Second");
            view.PageContainers.AddPage(first);
            view.PageContainers.AddPage(second);
            var top = new ToolLabelDescriptor();
            var bottom = new ToolLabelDescriptor();
            first.AddChild(top);
            first.AddChild(bottom);
            var other = new ToolLabelDescriptor();
            second.AddChild(other);
            var pages = new PagesViewModel(view, new ServiceContainer(), Mock.Of<IUserInteraction>(), true);
            // Held as IContainerViewModel so the test reaches the container only through the
            // events and properties that interface exposes.
            IContainerViewModel container = new TestPageViewModel(pages);

            // A new listener gets the page's controls last first, so adding each at the front keeps
            // the page's order.
            var shown = new List<IControlDescriptor>();
            // Records the LoadingContainerNode flag at each ChildAdded, so the test can tell adds
            // made while switching pages from later edits.
            var loadedWhileLoading = new List<bool>();
            container.ChildAdded += control => { shown.Insert(0, control); loadedWhileLoading.Add(container.LoadingContainerNode); };
            container.ChildRemoved += control => shown.Remove(control);
            var changed = new List<string>();
            container.ContainerNodeChanged += node => changed.Add("changed " + ((Page)node).Name);
            container.ContainerNodeLoaded += node => changed.Add("loaded " + ((Page)node).Name);
            // Before any switch, the container follows the first page added to the view.
            Assert.Same(first, container.ContainerNode);
            Assert.Equal(new IControlDescriptor[] { top, bottom }, shown);

            // Switching pages removes the first page's controls through ChildRemoved and replays
            // the second page's through ChildAdded, leaving only other in shown.
            pages.CurrentPage = second;
            Assert.Equal(new IControlDescriptor[] { other }, shown);
            Assert.True(loadedWhileLoading.Last());
            // ContainerNodeChanged fires before ContainerNodeLoaded. Nothing is recorded for the
            // first page because the handlers were attached after it was already shown.
            Assert.Equal(new[] { "changed Second", "loaded Second" }, changed);
            // The loading flag was true during the replayed adds and is cleared once the switch
            // has finished.
            Assert.False(container.LoadingContainerNode);

            // Controls put on or taken off the page shown reach the view; the other page's do not.
            var added = new ToolLabelDescriptor();
            // The ChildAdded handler always inserts at the front of shown, so the expected order
            // holds only because added also goes to index 0 of the page.
            second.InsertChild(added, 0);
            // top belongs to the page no longer shown, so removing it leaves shown unchanged.
            first.RemoveChild(top);
            Assert.Equal(new IControlDescriptor[] { added, other }, shown);
            second.RemoveChild(added);
            Assert.Equal(new IControlDescriptor[] { other }, shown);
        }

        [Fact]
        public void NewPagesAndFoldersAreNamedApartAndInsertedBesideTheSelection()
        {
            var view = new OnlineView(new LocalizedString("Main"), new ToolDeviceToSidSpecificationsMaps());
            // AddPage with no argument names each new page after the names already taken: "Page",
            // then "Page 2".
            var page = view.PageContainers.AddPage();
            var secondPage = view.PageContainers.AddPage();
            var folder = view.PageContainers.AddFolder();
            Assert.Equal(new[] { "Page", "Page 2", "Folder" }, view.PageContainers.Select(container => container.DisplayName));

            var before = view.PageContainers.InsertNewBefore(secondPage);
            // With a null second argument, a new container is made and placed directly after page.
            // The assertion below shows it is named "Folder 3".
            var after = view.PageContainers.InsertNewAfter(page, null);
            var moved = new Page("Moved");
            // Given an existing page, InsertNewAfter places that page after folder instead of
            // making a new container.
            view.PageContainers.InsertNewAfter(folder, moved);
            // after sits right behind page and before right ahead of secondPage, so the two
            // inserts do not disturb each other's positions.
            Assert.Equal(new IPageContainer[] { page, after, before, secondPage, folder, moved }, view.PageContainers.ToArray());
            Assert.Equal("Folder 3", after.DisplayName);
        }

        [Fact]
        public void AnAddRecordedWithoutAPositionIsPutBackWhereItStood()
        {
            var page = new Page("Page");
            var first = new ToolLabelDescriptor();
            var second = new ToolLabelDescriptor();
            page.AddChild(first);
            page.AddChild(second);
            // The operation is built after first is already on the page, with no index given, so
            // it has to find the child's position itself.
            var operation = new AddOperation("Paste component", page, first);

            operation.Undo();
            Assert.Equal(new[] { second }, page.Children.OfType<ToolLabelDescriptor>());
            // Redo puts first back at index 0, where it stood before Undo, rather than at the end
            // behind second.
            operation.Redo();
            Assert.Equal(new[] { first, second }, page.Children.OfType<ToolLabelDescriptor>());
            // ToString returns the description the operation was built with.
            Assert.Equal("Paste component", operation.ToString());
        }

        [Fact]
        public void ADevicesNewDefaultSidRebindsTheComponentsOfTheView()
        {
            var device = new DeviceName("Drive");
            // The two labels share a name and address and differ only in string size, 8 against
            // 32, so a rebinding shows up in MaxCharacterCount.
            var shortLabel = TestSid.Basic("Label", 0x10, new StringDescriptor(Encoding.ASCII, 8));
            var shortSid = new NullSidDocument(new ApplicationIdentifier("Short_1.0", ".sid"));
            shortSid.ParameterDescriptors.Add(shortLabel.Name, shortLabel);
            var longLabel = TestSid.Basic("Label", 0x10, new StringDescriptor(Encoding.ASCII, 32));
            var longSid = new NullSidDocument(new ApplicationIdentifier("Long_1.0", ".sid"));
            longSid.ParameterDescriptors.Add(longLabel.Name, longLabel);
            // The device map starts with shortSid; longMap is added as a second specification for
            // the same device.
            var map = new ToolDeviceToSidSpecificationsMap(device, shortSid);
            var longMap = new SidDescriptionToSidDocumentMap(device, longSid);
            map.SidDescriptionToSidDocumentMaps.Add(longMap);
            var view = new OnlineView(new LocalizedString("Main"), new ToolDeviceToSidSpecificationsMaps(new[] { map }));
            var page = view.PageContainers.AddPage();
            // The component is bound to the short label first, so its character count starts at 8.
            var text = new StringViewDescriptor(new LocalizedString("Label"), new ToolParameterName(device, shortLabel.Name), shortLabel);
            page.AddChild(text);
            Assert.Equal(((StringDescriptor)shortLabel.DataTypeDescriptor).MaxSize, text.MaxCharacterCount);

            map.DefaultSidDescriptionToSidDocumentMap = longMap;
            // Assigning the default alone is not checked. It is this notification to the view that
            // rebinds the view's components to the new default document.
            view.DefaultSidSpecificationChanged(map, new UserMessagesViewModel(view));

            // The new default moves to the front of the device's list of SID maps.
            Assert.Same(longMap, map.SidDescriptionToSidDocumentMaps.First());
            Assert.Equal(((StringDescriptor)longLabel.DataTypeDescriptor).MaxSize, text.MaxCharacterCount);
            // Guards that the two sizes differ, so the equality above could not pass while the
            // component stays bound to the short label.
            Assert.NotEqual(((StringDescriptor)shortLabel.DataTypeDescriptor).MaxSize, text.MaxCharacterCount);
        }
        [Fact]
        public void DevicesAreAddedToAndRemovedFromEveryOnlineViewUnderNamesOfTheirOwn()
        {
            using (var sid = new PumpSid())
            using (var tool = new ToolDocument(sid.Document))
            {
                // A second online view, so the new device has to reach every online view and not
                // just the current one.
                tool.AddOnlineView();
                var added = tool.AddDevice(sid.Document);
                // AddDevice returns the new device's name, numbered 2 because "Device" is already
                // taken.
                Assert.Equal("Device 2", added.DefaultName);
                Assert.All(tool.OnlineViews, view => Assert.Equal(new[] { "Device", "Device 2" }, view.ToolDeviceToSidSpecificationsMaps.Select(map => map.Name.DefaultName)));
                // Settings views keep their single device map; the added device goes only to
                // online views.
                Assert.Single(tool.SettingsViews[0].ToolDeviceToSidSpecificationsMaps);
                Assert.True(tool.HasChanged);

                // A device is found by the name it is shown under.
                var shown = tool.OnlineViews[0].ToolDeviceToSidSpecificationsMaps[1].Name;
                shown.LocalizedName = "Feed pump";
                // GetDeviceName matches the localized name the device is shown under, so once it
                // is renamed the default name "Device 2" no longer finds it.
                Assert.Same(shown, tool.GetDeviceName("Feed pump"));
                Assert.Null(tool.GetDeviceName("Device 2"));

                // The last device stays.
                Assert.False(tool.CanRemoveDevices(new[] { new DeviceName("Device"), added }));
                Assert.True(tool.CanRemoveDevices(new[] { added }));
                tool.RemoveDevice(added);
                Assert.All(tool.OnlineViews, view => Assert.Equal(new[] { "Device" }, view.ToolDeviceToSidSpecificationsMaps.Select(map => map.Name.DefaultName)));
                // Once the device is removed, its number is free again, so the next device gets
                // "Device 2" once more.
                Assert.Equal("Device 2", tool.AddDevice(sid.Document).DefaultName);

                // A new settings editor is named after the specification its settings follow.
                SettingsView addedView = null;
                // SettingsViewAdded hands over the same object that AddSettingsView returns.
                tool.SettingsViewAdded += view => addedView = view;
                var editorView = tool.AddSettingsView(sid.Document.Specification);
                Assert.Same(addedView, editorView);
                Assert.Equal("Pump Version-2", editorView.ToString());
                // A second editor for the same specification gets the next free number, " 2".
                Assert.Equal("Pump Version-2 2", tool.AddSettingsView(sid.Document.Specification).ToString());
                // The new settings view's single device map has no SID document assigned.
                Assert.Null(editorView.ToolDeviceToSidSpecificationsMaps.Single().DefaultSidDescriptionToSidDocumentMap.SidDocument);
            }
        }

        [Fact]
        public void ViewsOfAnotherToolFileAreImportedUnderNamesOfTheirOwn()
        {
            // Unique name under the temp folder, so parallel or repeated runs do not share a file.
            string path = Path.Combine(Path.GetTempPath(), "wdesigner-" + Guid.NewGuid().ToString("N") + ".wtool");
            try
            {
                using (var sid = new PumpSid())
                using (var tool = new ToolDocument(sid.Document))
                {
                    // A second tool whose online view is also named "Service", so importing it
                    // clashes with the receiving tool's view of that name.
                    using (var source = new ToolDocument(sid.Document))
                    {
                        source.CurrentOnlineView.Name = new LocalizedString("Service");
                        source.CurrentOnlineView.PageContainers.AddPage(new Page("Overview"));
                        // The source gets an extra device that the imported view must not bring
                        // along.
                        source.AddDevice(sid.Document);
                        using (var file = File.Create(path))
                        {
                            source.SaveTo(path, file);
                        }
                    }
                    tool.CurrentOnlineView.Name = new LocalizedString("Service");
                    string[] fileNames = { path };
                    var userInteraction = new Mock<IUserInteraction>();
                    // The mocked prompt hands back the saved file through the out parameter and
                    // reports that the user confirmed.
                    userInteraction.Setup(ui => ui.PromptForFileName(out fileNames, It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>())).Returns(true);

                    using (var importViews = new ImportViewsViewModel(tool, new ServiceContainer()))
                    {
                        importViews.SetUserInteraction(userInteraction.Object);
                        // Browse stores the chosen file name and lists the views that file holds.
                        importViews.Browse();
                        Assert.Equal(path, importViews.FileName);
                        Assert.Equal(new[] { "Service", "Settings View" }, importViews.Views.Select(view => view.Name));
                        // Nothing can be imported until a view is selected.
                        Assert.False(importViews.CanImport());
                        importViews.Views[0].IsSelected = true;
                        importViews.Import();

                        // Imported views drop out of the list, leaving only the settings view.
                        Assert.Equal(new[] { "Settings View" }, importViews.Views.Select(view => view.Name));
                        var imported = tool.OnlineViews[1];
                        // The clash with the existing "Service" view is resolved by numbering the
                        // imported one.
                        Assert.Equal("Service 2", imported.Name.ToString());
                        Assert.Equal("Overview", imported.Pages.GetPage(0).DisplayName);
                        // The view takes the devices of the tool it joins.
                        Assert.Equal(new[] { "Device" }, imported.ToolDeviceToSidSpecificationsMaps.Select(map => map.Name.DefaultName));
                        // The imported view resolves the receiving tool through its services, not
                        // the tool it was saved from.
                        Assert.Same(tool, imported.GetService(typeof(ToolDocument)));

                        importViews.Views[0].IsSelected = true;
                        importViews.Import();
                        // The imported settings view is numbered because the tool already holds a
                        // "Settings View".
                        Assert.Equal(new[] { "Settings View", "Settings View 2" }, tool.SettingsViews.Select(view => view.ToString()));
                    }
                    // The imported view and its pages stay in the tool after the import view model
                    // is disposed.
                    Assert.Equal("Overview", tool.OnlineViews[1].Pages.GetPage(0).DisplayName);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void APageFolderIsSharedWithTheViewsOfItsKindThatDoNotHoldIt()
        {
            using (var sid = new PumpSid())
            using (var tool = new ToolDocument(sid.Document))
            {
                // A second online view that does not hold the folder, so it is the only view
                // offered for sharing.
                var second = tool.AddOnlineView();
                var folder = tool.CurrentOnlineView.PageContainers.AddFolder();
                folder.PageContainers.AddPage(new Page("Overview"));
                bool sharingUpdated = false;
                tool.SharingUpdated += () => sharingUpdated = true;

                using (var sharing = new SharingSelectionViewModel(tool, folder, Mock.Of<IUserInteraction>()))
                {
                    Assert.Equal(new[] { "Online View 2" }, sharing.Views.Select(view => view.Name));
                    // Sharing stays unavailable until a view is selected.
                    Assert.False(sharing.CanShare());
                    sharing.Views[0].IsSelected = true;
                    sharing.Share();
                    // Views that now hold the folder drop out of the list.
                    Assert.Empty(sharing.Views);
                }

                Assert.Contains(folder, second.PageContainers);
                Assert.True(folder.IsShared);
                // The same folder object is added to the second view, so its page is seen there
                // too.
                Assert.Equal("Overview", second.PageContainers.Pages.Single().DisplayName);
                // SharingUpdated is raised on the tool, and the handler was attached before Share
                // was called.
                Assert.True(sharingUpdated);
            }
        }

        [Fact]
        public void TheDevicesOfAnOpenedToolGetTheSidFilesOfTheirSpecifications()
        {
            // Unique temporary folder, serving as the only place the SID store searches.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wdesigner-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                using (var sid = new PumpSid())
                {
                    // Copies the pump SID into the searched folder, so its specification can be
                    // found there on disk.
                    File.Copy(((SidDocument)sid.Document).FilePath, Path.Combine(folder, "pump.sid"));
                    var stream = new MemoryStream();
                    using (var tool = new ToolDocument(sid.Document))
                    {
                        // Adds a device whose mocked SID has a specification that no file in the
                        // folder provides.
                        tool.AddDevice(Mock.Of<ISidDocument>(fan => fan.Specification == "Fan Version-1"));
                        tool.SaveTo("pump.wtool", stream);
                    }
                    // Rewinds the stream so Open reads the tool from its start.
                    stream.Position = 0;
                    using (var opened = ToolDocument.Open(stream, "pump", new LegacyUIDeserializer(), null))
                    {
                        var maps = opened.ToolDeviceToSidSpecificationsMaps.SelectMany(map => map.SidDescriptionToSidDocumentMaps).ToList();
                        // A freshly opened tool's maps carry specifications only, with no SID
                        // documents assigned.
                        Assert.All(maps, map => Assert.Null(map.SidDocument));
                        var services = new ServiceContainer();
                        // The assigner looks SID files up through an ISidDocumentProvider taken
                        // from the services, here a store over the temporary folder.
                        services.AddService(typeof(ISidDocumentProvider), new SidFileStore(null, new[] { folder }));
                        var userInteraction = new Mock<IUserInteraction>();

                        new SidDocumentAssigner(services).AssignSidDocuments(userInteraction.Object, opened);

                        Assert.All(maps.Where(map => map.Specification == "Pump Version-2"), map => Assert.Equal("Pump Version-2", map.SidDocument.Specification));
                        // Only the pump maps are filled: two maps end up with a document, and the
                        // fan map stays without one.
                        Assert.Equal(2, maps.Count(map => map.SidDocument != null));
                        Assert.Null(maps.Single(map => map.Specification == "Fan Version-1").SidDocument);
                        // Exactly one warning is given, and it names the missing fan specification
                        // but not the pump specification that was found.
                        userInteraction.Verify(ui => ui.WarnUser(It.IsAny<string>(), It.Is<string>(message => message.Contains("Fan Version-1") && !message.Contains("Pump"))), Times.Once);
                        // Disposes each distinct document the assigner opened, since several maps
                        // can hold the same one.
                        maps.Where(map => map.SidDocument != null).Select(map => map.SidDocument).Distinct().ToList().ForEach(document => document.Dispose());
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// The designed editor of a settings view closes as the designer removes the view.
    /// </summary>
    [Collection("SynchronizationContext")]
    public class DesignerSettingsEditorTests
    {
        [Fact]
        public void TheEditorOfASettingsViewClosesAsTheViewIsRemoved()
        {
            using (var sid = new PumpSid())
            using (var tool = new ToolDocument(sid.Document))
            {
                var view = tool.SettingsViews.Single();
                var viewFactory = new Mock<ISettingsViewFactory>();
                // Any view model passed to the factory gets a mocked window, so opening an editor
                // shows no real UI.
                viewFactory.Setup(factory => factory.GetView(It.IsAny<object>(), It.IsAny<object>())).Returns(new Mock<IWindowView>().Object);
                var services = new ServiceContainer();
                services.AddService(typeof(ISettingsViewFactory), viewFactory.Object);
                services.AddService(typeof(IToolDocumentProvider), Mock.Of<IToolDocumentProvider>(provider => provider.ToolDocument == tool));
                var manager = new SettingsManagerService(Mock.Of<IUserInteraction>(), services, null);
                // Opens the designed editor for the view; ActivateDesignedSettingsEditorIfOpen
                // returns non-null while that editor stays open.
                manager.ActivateDesignedSettingsEditorToPage(view, null, null);
                Assert.NotNull(manager.ActivateDesignedSettingsEditorIfOpen(view));

                // Closing by view has to remove the editor from the manager's list as well as
                // close it.
                manager.CloseSettingsEditor(view);

                Assert.Null(manager.ActivateDesignedSettingsEditorIfOpen(view));
                Assert.Empty(manager.SettingsEditors);
            }
        }
    }
}
