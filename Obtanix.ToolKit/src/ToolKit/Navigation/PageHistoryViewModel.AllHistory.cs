using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// The lists of the history: the pages behind and ahead (the drop-downs of the back and forward
    /// buttons) and all pages visited (the panel listing the whole history), and going to one of
    /// them.
    /// </summary>
    public partial class PageHistoryViewModel
    {
        /// <summary>
        /// The pages behind the current one, nearest first.
        /// </summary>
        public Page[] BackwardHistory => PagesOf(_history.BackwardHistory);

        /// <summary>
        /// The pages left by going back, nearest first.
        /// </summary>
        public Page[] ForwardHistory => PagesOf(_history.ForwardHistory);

        /// <summary>
        /// The pages visited, latest first.
        /// </summary>
        public Page[] AllHistory => PagesOf(_history.EntireHistory).Reverse().ToArray();

        public bool CanShowHistoryPage(object page)
        {
            return page is Page historyPage && PagesViewModel.GetPage(historyPage.Guid) != null;
        }

        /// <summary>
        /// Shows a page of the history: one behind or ahead is reached by going back or forward to
        /// it; another visit is recorded as a new one.
        /// </summary>
        public void ShowHistoryPage(object page)
        {
            if (CanShowHistoryPage(page))
            {
                ShowPageOf(_history.NavigateToRecentHistoryItem(((Page)page).Guid));
            }
        }

        private static Page[] PagesOf(IHistoryItem[] historyItems)
        {
            return historyItems.OfType<PageHistoryItem>().Select(item => item.Page).ToArray();
        }

        /// <summary>
        /// Called as pages are shown and as pages leave the history.
        /// </summary>
        private void SignalAllHistoryChanged()
        {
            SignalPropertyChanged(nameof(BackwardHistory));
            SignalPropertyChanged(nameof(ForwardHistory));
            SignalPropertyChanged(nameof(AllHistory));
        }
    }
}
