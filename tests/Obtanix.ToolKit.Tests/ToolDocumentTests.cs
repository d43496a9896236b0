using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ToolDocumentTests : IDisposable
    {
        private const string SidXml = @"<?xml version=""1.0""?>
<ServiceInterfaceDefinition Specification=""Pump Version-2"" Identifier=""PUMP-1"" ApplicationDescription=""Pump control"">
  <Namespace Name=""Motor"">
    <DataItem Name=""Speed"" Access=""ReadWrite"">
      <Integer Size=""16"" IsSigned=""true"" />
      <CommunicationProperties Handle=""33751089"" />
      <Units>rpm</Units>
      <InitialValue>100</InitialValue>
    </DataItem>
  </Namespace>
</ServiceInterfaceDefinition>";

        private readonly string _sidPath = Path.Combine(Path.GetTempPath(), "toolkit-tests-pump-" + Guid.NewGuid().ToString("N") + ".sid");
        private readonly ISidDocument _sid;

        public ToolDocumentTests()
        {
            using (var file = new FileStream(_sidPath, FileMode.Create, FileAccess.Write))
            {
                var gzip = new GZipStream(file, CompressionMode.Compress);
                var formatted = new FormattedStream(file, gzip, FormattedStream.FormatTypes.Compress, 1);
                var bytes = Encoding.UTF8.GetBytes(SidXml);
                formatted.Write(bytes, 0, bytes.Length);
                formatted.Close();
            }
            _sid = new SidDocument(_sidPath);
        }

        public void Dispose()
        {
            _sid.Dispose();
            File.Delete(_sidPath);
        }

        [Fact]
        public void PageEditsAreUndoneAndRedoneThroughThePageHistory()
        {
            using (var tool = new ToolDocument(_sid))
            {
                var pages = tool.CurrentOnlineView.Pages;
                var first = pages.InsertNewPageAt(0);
                var second = pages.InsertNewPageAt(1);
                first.Name = new LocalizedString("Overview");

                first.ChangeHistory.Undo();
                Assert.Equal("Page 1", first.DisplayName);
                first.ChangeHistory.Redo();
                Assert.Equal("Overview", first.DisplayName);

                // Renaming through the collection is seen by its listeners; moving keeps the
                // order the enumerator walks.
                Page renamed = null;
                pages.PageNameChanged += (collection, page) => renamed = page;
                second.Name = new LocalizedString("Details");
                Assert.Same(second, renamed);

                var enumerator = pages.GetEnumerator();
                enumerator.Current = second;
                pages.MovePage(enumerator, 0);
                Assert.Equal(new[] { "Details", "Overview" }, new[] { pages.GetPage(0).DisplayName, pages.GetPage(1).DisplayName });
            }
        }

        [Fact]
        public void AToolKeepsOneOnlineViewAndFollowsTheRemovedCurrentView()
        {
            using (var tool = new ToolDocument(_sid))
            {
                var first = tool.CurrentOnlineView;
                Assert.False(tool.CanRemoveOnlineViews(new[] { first }));

                var second = tool.AddOnlineView();
                Assert.Equal("Online View 2", second.ToString());
                Assert.True(tool.CanRemoveOnlineViews(new[] { first }));
                Assert.False(tool.CanRemoveOnlineViews(new[] { first, second }));

                OnlineView current = null;
                tool.CurrentOnlineViewChanged += view => current = view;
                tool.RemoveOnlineView(first);
                Assert.Same(second, tool.CurrentOnlineView);
                Assert.Same(second, current);
                Assert.Equal(1, tool.OnlineViewCount);
            }
        }
    }
}
