using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// A visit to a page in the page history, shown by the page's name.
    /// </summary>
    public class PageHistoryItem : IHistoryItem
    {
        public PageHistoryItem(Page page)
        {
            Page = page;
        }

        public Guid Guid => Page.Guid;

        public Page Page { get; }

        public override string ToString()
        {
            return Page.DisplayName;
        }

        /// <summary>
        /// The entry holds nothing of its own to release; the page belongs to its view.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
