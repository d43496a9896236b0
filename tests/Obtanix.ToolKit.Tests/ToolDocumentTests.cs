/*
 * Opens a ToolDocument on the pump sample document and checks two sets of rules. One test covers
 * page edits: undo and redo through each page's history, rename notices from the page collection,
 * and moving a page. The other covers online views: a tool always keeps at least one, and the
 * current view follows when it is removed.
 */
using System;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ToolDocumentTests : IDisposable
    {
        /// <summary>
        /// A new sample document for each test, released in Dispose.
        /// </summary>
        private readonly PumpSid _pump = new PumpSid();

        public void Dispose() => _pump.Dispose();

        [Fact]
        public void PageEditsAreUndoneAndRedoneThroughThePageHistory()
        {
            using (var tool = new ToolDocument(_pump.Document))
            {
                var pages = tool.CurrentOnlineView.Pages;
                var first = pages.InsertNewPageAt(0);
                var second = pages.InsertNewPageAt(1);
                first.Name = new LocalizedString("Overview");

                // Undoing the rename brings back the default name the first page was created with.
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
                // MovePage moves the page the enumerator points at, so the enumerator is set to
                // the second page before it is moved to index 0.
                enumerator.Current = second;
                pages.MovePage(enumerator, 0);
                Assert.Equal(new[] { "Details", "Overview" }, new[] { pages.GetPage(0).DisplayName, pages.GetPage(1).DisplayName });
            }
        }

        [Fact]
        public void AToolKeepsOneOnlineViewAndFollowsTheRemovedCurrentView()
        {
            using (var tool = new ToolDocument(_pump.Document))
            {
                var first = tool.CurrentOnlineView;
                // The only online view cannot be removed.
                Assert.False(tool.CanRemoveOnlineViews(new[] { first }));

                var second = tool.AddOnlineView();
                Assert.Equal("Online View 2", second.ToString());
                Assert.True(tool.CanRemoveOnlineViews(new[] { first }));
                // Removing every view at once is refused as well, so at least one view always
                // stays.
                Assert.False(tool.CanRemoveOnlineViews(new[] { first, second }));

                OnlineView current = null;
                tool.CurrentOnlineViewChanged += view => current = view;
                // Removing the current view makes the remaining view current and raises the change
                // event with it.
                tool.RemoveOnlineView(first);
                Assert.Same(second, tool.CurrentOnlineView);
                Assert.Same(second, current);
                Assert.Equal(1, tool.OnlineViewCount);
            }
        }
    }
}
