using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using Moq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Tests;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Navigation;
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
    public class WDesignerTests
    {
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
            IContainerViewModel container = new TestPageViewModel(pages);

            // A new listener gets the page's controls last first, so adding each at the front keeps
            // the page's order.
            var shown = new List<IControlDescriptor>();
            var loadedWhileLoading = new List<bool>();
            container.ChildAdded += control => { shown.Insert(0, control); loadedWhileLoading.Add(container.LoadingContainerNode); };
            container.ChildRemoved += control => shown.Remove(control);
            var changed = new List<string>();
            container.ContainerNodeChanged += node => changed.Add("changed " + ((Page)node).Name);
            container.ContainerNodeLoaded += node => changed.Add("loaded " + ((Page)node).Name);
            Assert.Same(first, container.ContainerNode);
            Assert.Equal(new IControlDescriptor[] { top, bottom }, shown);

            pages.CurrentPage = second;
            Assert.Equal(new IControlDescriptor[] { other }, shown);
            Assert.True(loadedWhileLoading.Last());
            Assert.Equal(new[] { "changed Second", "loaded Second" }, changed);
            Assert.False(container.LoadingContainerNode);

            // Controls put on or taken off the page shown reach the view; the other page's do not.
            var added = new ToolLabelDescriptor();
            second.InsertChild(added, 0);
            first.RemoveChild(top);
            Assert.Equal(new IControlDescriptor[] { added, other }, shown);
            second.RemoveChild(added);
            Assert.Equal(new IControlDescriptor[] { other }, shown);
        }

        [Fact]
        public void NewPagesAndFoldersAreNamedApartAndInsertedBesideTheSelection()
        {
            var view = new OnlineView(new LocalizedString("Main"), new ToolDeviceToSidSpecificationsMaps());
            var page = view.PageContainers.AddPage();
            var secondPage = view.PageContainers.AddPage();
            var folder = view.PageContainers.AddFolder();
            Assert.Equal(new[] { "Page", "Page 2", "Folder" }, view.PageContainers.Select(container => container.DisplayName));

            var before = view.PageContainers.InsertNewBefore(secondPage);
            var after = view.PageContainers.InsertNewAfter(page, null);
            var moved = new Page("Moved");
            view.PageContainers.InsertNewAfter(folder, moved);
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
            var operation = new AddOperation("Paste component", page, first);

            operation.Undo();
            Assert.Equal(new[] { second }, page.Children.OfType<ToolLabelDescriptor>());
            operation.Redo();
            Assert.Equal(new[] { first, second }, page.Children.OfType<ToolLabelDescriptor>());
            Assert.Equal("Paste component", operation.ToString());
        }

        [Fact]
        public void ADevicesNewDefaultSidRebindsTheComponentsOfTheView()
        {
            var device = new DeviceName("Drive");
            var shortLabel = TestSid.Basic("Label", 0x10, new StringDescriptor(Encoding.ASCII, 8));
            var shortSid = new NullSidDocument(new ApplicationIdentifier("Short_1.0", ".sid"));
            shortSid.ParameterDescriptors.Add(shortLabel.Name, shortLabel);
            var longLabel = TestSid.Basic("Label", 0x10, new StringDescriptor(Encoding.ASCII, 32));
            var longSid = new NullSidDocument(new ApplicationIdentifier("Long_1.0", ".sid"));
            longSid.ParameterDescriptors.Add(longLabel.Name, longLabel);
            var map = new ToolDeviceToSidSpecificationsMap(device, shortSid);
            var longMap = new SidDescriptionToSidDocumentMap(device, longSid);
            map.SidDescriptionToSidDocumentMaps.Add(longMap);
            var view = new OnlineView(new LocalizedString("Main"), new ToolDeviceToSidSpecificationsMaps(new[] { map }));
            var page = view.PageContainers.AddPage();
            var text = new StringViewDescriptor(new LocalizedString("Label"), new ToolParameterName(device, shortLabel.Name), shortLabel);
            page.AddChild(text);
            Assert.Equal(((StringDescriptor)shortLabel.DataTypeDescriptor).MaxSize, text.MaxCharacterCount);

            map.DefaultSidDescriptionToSidDocumentMap = longMap;
            view.DefaultSidSpecificationChanged(map, new UserMessagesViewModel(view));

            Assert.Same(longMap, map.SidDescriptionToSidDocumentMaps.First());
            Assert.Equal(((StringDescriptor)longLabel.DataTypeDescriptor).MaxSize, text.MaxCharacterCount);
            Assert.NotEqual(((StringDescriptor)shortLabel.DataTypeDescriptor).MaxSize, text.MaxCharacterCount);
        }
    }
}
