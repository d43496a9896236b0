using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    /// <summary>
    /// The pages of a view as the application navigates them: the current page, next and
    /// previous, and adding, deleting and moving pages. Built for a view, it shows that view;
    /// built without one, it shows the current online view of the tool the
    /// IToolDocumentProvider service holds, following tools as they open and close.
    /// </summary>
    public partial class PagesViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly bool _isDesigning;
        private readonly uint _minimumAllowedPages;
        private readonly IToolDocumentProvider _toolDocumentProvider;
        private BaseView _currentView;
        private PageCollectionEnumerator _pageEnumerator;
        private Page _currentPage;
        private PageContainerViewModel _currentPageContainerViewModel;

        /// <summary>
        /// Pages of the open tool's online view.
        /// </summary>
        /// <param name="minimumAllowedPages">How many pages deleting leaves at least.</param>
        public PagesViewModel(IServiceProvider serviceProvider, IUserInteraction userInteraction, uint minimumAllowedPages = 0)
        {
            ServiceProvider = serviceProvider;
            UserInteraction = userInteraction;
            _minimumAllowedPages = minimumAllowedPages;
            PageContainerViewModels = new ObservableCollection<PageContainerViewModel>();

            _toolDocumentProvider = serviceProvider?.GetService(typeof(IToolDocumentProvider)) as IToolDocumentProvider;
            if (_toolDocumentProvider != null)
            {
                _toolDocumentProvider.ToolDocumentOpened += ToolDocumentProviderToolDocumentOpened;
                _toolDocumentProvider.NewToolDocumentOpened += ToolDocumentProviderToolDocumentOpened;
                _toolDocumentProvider.ToolDocumentClosed += ToolDocumentProviderToolDocumentClosed;
                if (_toolDocumentProvider.ToolDocument != null)
                {
                    ToolDocumentProviderToolDocumentOpened();
                }
            }
        }

        /// <summary>
        /// Pages of the given view.
        /// </summary>
        /// <param name="minimumAllowedPages">How many pages deleting leaves at least.</param>
        public PagesViewModel(BaseView view, IServiceProvider serviceProvider, IUserInteraction userInteraction, bool isDesigning, uint minimumAllowedPages = 0)
        {
            ServiceProvider = serviceProvider;
            UserInteraction = userInteraction;
            _isDesigning = isDesigning;
            _minimumAllowedPages = minimumAllowedPages;
            PageContainerViewModels = new ObservableCollection<PageContainerViewModel>();
            CurrentViewChanged(view);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before the current page changes.
        /// </summary>
        public event Action CurrentPageChanging;

        /// <summary>
        /// Raised with the new current page (null when there is none).
        /// </summary>
        public event Action<Page> CurrentPageChanged;

        /// <summary>
        /// Raised when pages were added, deleted or moved, or the view changed, so navigation
        /// targets may have come or gone.
        /// </summary>
        public event Action PageAvailabilityChanged;

        public IServiceProvider ServiceProvider { get; }

        public IUserInteraction UserInteraction { get; }

        public virtual bool Designing => _isDesigning;

        /// <summary>
        /// The tool whose pages are shown, when shown through the IToolDocumentProvider service.
        /// </summary>
        public ToolDocument ToolDocument { get; private set; }

        public BaseView CurrentView => _currentView;

        /// <summary>
        /// The cursor over the view's pages that inserting and deleting work at.
        /// </summary>
        public PageCollectionEnumerator PageEnumerator => _pageEnumerator;

        /// <summary>
        /// One entry per page of the view, in order.
        /// </summary>
        public ObservableCollection<PageContainerViewModel> PageContainerViewModels { get; }

        /// <summary>
        /// The entry selected in the page list; selecting one that holds a page goes to it.
        /// </summary>
        public PageContainerViewModel CurrentPageContainerViewModel
        {
            get { return _currentPageContainerViewModel; }
            set
            {
                _currentPageContainerViewModel = value;
                SignalPropertyChanged(nameof(CurrentPageContainerViewModel));
                if (value?.Page != null)
                {
                    CurrentPage = value.Page;
                }
            }
        }

        /// <summary>
        /// The entries of pages selected in the page list.
        /// </summary>
        public IEnumerable<PageContainerViewModel> SelectedPageItems => PageContainerViewModels.Where(item => item.IsSelected && item.Page != null).ToArray();

        public Page CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (ReferenceEquals(value, _currentPage))
                {
                    return;
                }

                CurrentPageChanging?.Invoke();
                _currentPage = value;
                if (_pageEnumerator != null && !ReferenceEquals(_pageEnumerator.Current, value))
                {
                    _pageEnumerator.Current = value;
                }

                SignalPageChanged();
            }
        }

        public bool CanGotoNextPage()
        {
            return _currentView != null && GetNextVisiblePage(_currentPage) != null;
        }

        public void GotoNextPage()
        {
            if (CanGotoNextPage())
            {
                CurrentPage = GetNextVisiblePage(_currentPage);
            }
        }

        public bool CanGotoPreviousPage()
        {
            return _currentView != null && GetPreviousVisiblePage(_currentPage) != null;
        }

        public void GotoPreviousPage()
        {
            if (CanGotoPreviousPage())
            {
                CurrentPage = GetPreviousVisiblePage(_currentPage);
            }
        }

        /// <summary>
        /// The view's page with that guid, in a folder or not; null when it has none.
        /// </summary>
        public Page GetPage(Guid guid)
        {
            return _currentView == null ? null : Flatten(_currentView.PageContainers).OfType<Page>().FirstOrDefault(page => page.Guid == guid);
        }

        public bool IsPageAvailable(Guid guid)
        {
            return GetPage(guid) != null;
        }

        /// <summary>
        /// The name itself when no page of the view has it, else the name followed by the first
        /// free number, e.g. "Page 2".
        /// </summary>
        public string GetUniquePageContainerName(string name)
        {
            var names = new HashSet<string>(_currentView == null
                ? Enumerable.Empty<string>()
                : _currentView.PageContainers.Select(container => container.DisplayName));
            if (!names.Contains(name))
            {
                return name;
            }

            int number = 2;
            while (names.Contains(name + " " + number))
            {
                number++;
            }

            return name + " " + number;
        }

        public bool CanInsertPageAfter()
        {
            return _currentView != null;
        }

        /// <summary>
        /// Adds a new page after the current one and goes to it.
        /// </summary>
        public virtual void InsertPageAfter()
        {
            InsertNewPageAfter();
            CurrentPage = PageEnumerator.Current;
        }

        /// <summary>
        /// Adds the page after the current one and goes to it.
        /// </summary>
        public void InsertPageAfter(Page page)
        {
            if (!CanInsertPageAfter())
            {
                return;
            }

            SyncEnumerator();
            _currentView.Pages.InsertPageAfter(_pageEnumerator, page);
            PagesChanged();
            CurrentPage = page;
        }

        public bool CanDeleteCurrentPage()
        {
            return _currentPage != null && _currentView.Pages.PageCount > _minimumAllowedPages;
        }

        /// <summary>
        /// Deletes the current page; the next page (the previous one after the last) becomes
        /// current.
        /// </summary>
        public void DeleteCurrentPage()
        {
            if (!CanDeleteCurrentPage())
            {
                return;
            }

            SyncEnumerator();
            _currentView.Pages.DeletePageAt(_pageEnumerator);
            PagesChanged();
            CurrentPage = _pageEnumerator.Current;
        }

        public bool CanMovePageUp()
        {
            return _currentPage != null && _currentView.Pages.GetIndexOf(_currentPage) > 0;
        }

        public void MovePageUp()
        {
            MoveCurrentPage(-1);
        }

        public bool CanMovePageDown()
        {
            return _currentPage != null && _currentView.Pages.HasNext(_currentPage);
        }

        public void MovePageDown()
        {
            MoveCurrentPage(1);
        }

        /// <summary>
        /// The entry of the page list that became current; its page is shown.
        /// </summary>
        public virtual void CurrentPageItemChanged(PageViewModel pageItem)
        {
            CurrentPage = pageItem?.Page;
        }

        /// <summary>
        /// Opens the selected pages for editing; views that edit their pages elsewhere override it.
        /// </summary>
        public virtual void EditSelectedPage()
        {
        }

        public virtual void Dispose()
        {
            if (_toolDocumentProvider != null)
            {
                _toolDocumentProvider.ToolDocumentOpened -= ToolDocumentProviderToolDocumentOpened;
                _toolDocumentProvider.NewToolDocumentOpened -= ToolDocumentProviderToolDocumentOpened;
                _toolDocumentProvider.ToolDocumentClosed -= ToolDocumentProviderToolDocumentClosed;
            }

            SetView(null);
            Disposing();
        }

        /// <summary>
        /// Adds a new page after the current one and leaves PageEnumerator on it; the current
        /// page stays.
        /// </summary>
        protected void InsertNewPageAfter()
        {
            if (!CanInsertPageAfter())
            {
                return;
            }

            SyncEnumerator();
            _currentView.Pages.InsertNewPageAfter(_pageEnumerator);
            PagesChanged();
        }

        /// <summary>
        /// Shows the given view, from its first page; null shows none.
        /// </summary>
        protected void CurrentViewChanged(BaseView view)
        {
            SetView(view);
            SignalPropertyChanged(nameof(CurrentView));
            PageAvailabilityChanged?.Invoke();
            CurrentPage = GetNextVisiblePage(null);
        }

        protected virtual void ToolDocumentOpened()
        {
            CurrentViewChanged(ToolDocument.CurrentOnlineView);
        }

        protected virtual void ToolDocumentClosed(ToolDocument toolDocument)
        {
            CurrentViewChanged(null);
        }

        /// <summary>
        /// Tells the listeners the current page again, e.g. after a mode change.
        /// </summary>
        protected void SignalPageChanged()
        {
            SignalPropertyChanged(nameof(CurrentPage));
            CurrentPageChanged?.Invoke(_currentPage);
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetView(BaseView view)
        {
            if (_currentView != null)
            {
                _currentView.Pages.PageNameChanged -= PageNameChanged;
            }

            _currentView = view;
            _pageEnumerator = view?.Pages.GetEnumerator();
            ViewSet(view);
            if (_currentView != null)
            {
                _currentView.Pages.PageNameChanged += PageNameChanged;
            }

            RebuildPageContainerViewModels();
        }

        private void MoveCurrentPage(int offset)
        {
            if (_currentPage == null)
            {
                return;
            }

            SyncEnumerator();
            _currentView.Pages.MovePage(_pageEnumerator, _currentView.Pages.GetIndexOf(_currentPage) + offset);
            PagesChanged();
        }

        /// <summary>
        /// PageEnumerator may have been moved by a caller; page edits work at the current page.
        /// </summary>
        private void SyncEnumerator()
        {
            if (!ReferenceEquals(_pageEnumerator.Current, _currentPage))
            {
                _pageEnumerator.Current = _currentPage;
            }
        }

        private void PagesChanged()
        {
            RebuildPageContainerViewModels();
            PageAvailabilityChanged?.Invoke();
        }

        private void RebuildPageContainerViewModels()
        {
            SetPageCollection(PageContainers);
        }

        private void PageNameChanged(PageCollection pages, Page page)
        {
            foreach (var item in PageContainerViewModels.Where(item => ReferenceEquals(item.PageContainer, page)))
            {
                item.SignalNameChanged();
            }
        }

        private void ToolDocumentProviderToolDocumentOpened()
        {
            ToolDocument = _toolDocumentProvider.ToolDocument;
            ToolDocumentOpened();
        }

        private void ToolDocumentProviderToolDocumentClosed(ToolDocument toolDocument)
        {
            ToolDocumentClosed(toolDocument);
            ToolDocument = null;
        }
    }
}
