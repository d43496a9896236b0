using System;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// The pages visited through a PagesViewModel, for going back and forward as a browser does:
    /// each page shown is recorded, going back or forward shows the page recorded there, and a
    /// new visit after going back drops the forward entries.
    /// </summary>
    public partial class PageHistoryViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly History _history = new History();
        private bool _allHistoryShowing;

        public PageHistoryViewModel(IServiceProvider serviceProvider, PagesViewModel pagesViewModel)
        {
            ServiceProvider = serviceProvider;
            PagesViewModel = pagesViewModel;
            PagesViewModel.CurrentPageChanged += CurrentPageChanged;
            PagesViewModel.PageAvailabilityChanged += PageAvailabilityChanged;
            CurrentPageChanged(PagesViewModel.CurrentPage);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the panel listing the whole history is asked for.
        /// </summary>
        public event Action ShowAllHistoryRequested;

        /// <summary>
        /// Raised when the panel listing the whole history is to close.
        /// </summary>
        public event Action HideAllHistoryRequested;

        public IServiceProvider ServiceProvider { get; }

        public PagesViewModel PagesViewModel { get; }

        /// <summary>
        /// True while the panel listing the whole history is shown.
        /// </summary>
        public virtual bool AllHistoryShowing
        {
            get { return _allHistoryShowing; }
            set
            {
                _allHistoryShowing = value;
                SignalPropertyChanged(nameof(AllHistoryShowing));
            }
        }

        public void ShowAllHistory()
        {
            ShowAllHistoryRequested?.Invoke();
        }

        public void HideAllHistory()
        {
            HideAllHistoryRequested?.Invoke();
        }

        public bool CanNavigateBackwards()
        {
            return _history.BackwardHistory.Length > 0;
        }

        public bool CanNavigateForwards()
        {
            return _history.ForwardHistory.Length > 0;
        }

        /// <summary>
        /// Shows the page visited before the current one.
        /// </summary>
        public void NavigateBackwards()
        {
            var historyItem = _history.ReverseOne();
            while (IsShown(historyItem) && CanNavigateBackwards())
            {
                historyItem = _history.ReverseOne();
            }

            ShowPageOf(historyItem);
        }

        /// <summary>
        /// Shows the page left by going back.
        /// </summary>
        public void NavigateForwards()
        {
            var historyItem = _history.AdvanceOne();
            while (IsShown(historyItem) && CanNavigateForwards())
            {
                historyItem = _history.AdvanceOne();
            }

            ShowPageOf(historyItem);
        }

        public void Dispose()
        {
            PagesViewModel.CurrentPageChanged -= CurrentPageChanged;
            PagesViewModel.PageAvailabilityChanged -= PageAvailabilityChanged;
            _history.Dispose();
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Visits of the page shown are passed over (a page deleted between two visits of
        /// another leaves them side by side).
        /// </summary>
        private bool IsShown(IHistoryItem historyItem)
        {
            return historyItem is PageHistoryItem pageHistoryItem && ReferenceEquals(pageHistoryItem.Page, PagesViewModel.CurrentPage);
        }

        private void ShowPageOf(IHistoryItem historyItem)
        {
            var pageHistoryItem = historyItem as PageHistoryItem;
            if (pageHistoryItem == null)
            {
                return;
            }

            if (ReferenceEquals(PagesViewModel.CurrentPage, pageHistoryItem.Page))
            {
                // The page is shown already, so no page change records the visit.
                _history.Add(new PageHistoryItem(pageHistoryItem.Page));
                return;
            }

            PagesViewModel.CurrentPage = pageHistoryItem.Page;
        }

        /// <summary>
        /// Visits of pages that are gone (deleted, or of a view no longer shown) leave the
        /// history, so going back and forward skips them.
        /// </summary>
        private void PageAvailabilityChanged()
        {
            foreach (PageHistoryItem historyItem in _history.EntireHistory)
            {
                if (PagesViewModel.GetPage(historyItem.Guid) == null)
                {
                    _history.Remove(historyItem);
                }
            }

            SignalAllHistoryChanged();
        }

        private void CurrentPageChanged(Page page)
        {
            if (page != null)
            {
                _history.Add(new PageHistoryItem(page));
                SignalAllHistoryChanged();
            }
        }
    }
}
