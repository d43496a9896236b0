/*
 * Presents the page children of a view as an ordered, indexable list and edits them through the
 * view's own child operations. Every query rebuilds the list from the view's children, so page
 * indices skip non-page children and follow the current tree. InsertPage, DeletePageAt and Clear
 * also attach or detach the handler that relays each page's NameChanged as PageNameChanged. A
 * caller's PageCollectionEnumerator is moved to the inserted page or to a neighbour of the deleted
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The pages of a view in order, as the page tool strips, menus and history see them. It
    /// holds no pages itself: it works on the view's children, so the view stays the one owner.
    /// </summary>
    public partial class PageCollection
    {
        private readonly BaseView _view;

        /// <summary>
        /// Subscribes only to pages already in the view; later pages are subscribed when inserted
        /// through InsertPage.
        /// </summary>
        public PageCollection(BaseView view)
        {
            _view = view;
            foreach (var page in Pages)
            {
                page.NameChanged += PageNameChangedHandler;
            }
        }

        public event Action<PageCollection, Page> PageAdded;

        public event Action<PageCollection, Page> PageDeleted;

        public event Action<PageCollection, Page> PageMoved;

        public event Action<PageCollection, Page> PageNameChanged;

        /// <summary>
        /// Handed to the pages' parent view for the services its pages ask for while shown.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return _view.ServiceProvider; }
            set { _view.ServiceProvider = value; }
        }

        /// <summary>
        /// A new list on every access, filtered to Page children; index 0 is the first page, not
        /// the first child.
        /// </summary>
        private List<Page> Pages => _view.Children.OfType<Page>().ToList();

        public int PageCount => Pages.Count;

        public PageCollectionEnumerator GetEnumerator()
        {
            return new PageCollectionEnumerator(this);
        }

        public Page GetPage(int index)
        {
            var pages = Pages;
            return index >= 0 && index < pages.Count ? pages[index] : null;
        }

        public Page GetPage(Guid guid)
        {
            return Pages.FirstOrDefault(page => page.Guid == guid);
        }

        public int GetIndexOf(Page page)
        {
            return page == null ? -1 : Pages.IndexOf(page);
        }

        public bool Contains(Page page)
        {
            return GetIndexOf(page) >= 0;
        }

        /// <summary>
        /// The page after the given one; with no page given, the first.
        /// </summary>
        public Page GetNextPage(Page page)
        {
            // A null or unknown page gives index -1, so -1 + 1 = 0 returns the first page; past
            // the last page GetPage gives null.
            return GetPage(GetIndexOf(page) + 1);
        }

        public Page GetPreviousPage(Page page)
        {
            int index = GetIndexOf(page);
            return index > 0 ? GetPage(index - 1) : null;
        }

        public bool HasNext(Page page)
        {
            return GetNextPage(page) != null;
        }

        public bool HasPrevious(Page page)
        {
            return GetPreviousPage(page) != null;
        }

        public Page InsertNewPageAt(int pageIndex)
        {
            var page = new Page(GetUniquePageName());
            InsertPage(page, pageIndex);
            return page;
        }

        public Page InsertNewPageBefore(PageCollectionEnumerator enumerator)
        {
            // An enumerator on no page yields -1, clamped to 0 so the new page goes first.
            int index = Math.Max(0, GetIndexOf(enumerator.Current));
            var page = InsertNewPageAt(index);
            enumerator.Current = page;
            return page;
        }

        public Page InsertNewPageAfter(PageCollectionEnumerator enumerator)
        {
            var page = InsertNewPageAt(GetIndexOf(enumerator.Current) + 1);
            enumerator.Current = page;
            return page;
        }

        /// <summary>
        /// Deletes the enumerator's page; the enumerator moves to the next page, or to the
        /// previous one when the last was deleted.
        /// </summary>
        public void DeletePageAt(PageCollectionEnumerator enumerator)
        {
            var page = enumerator.Current;
            if (page == null || !Contains(page))
            {
                return;
            }
            // The neighbour is picked before removal, while indices still hold: deleting C from A,
            // B, C finds no next and takes B.
            var next = GetNextPage(page) ?? GetPreviousPage(page);
            page.NameChanged -= PageNameChangedHandler;
            _view.RemoveChild(page);
            enumerator.Current = next;
            PageDeleted?.Invoke(this, page);
        }

        public void MovePage(PageCollectionEnumerator enumerator, int newIndex)
        {
            var page = enumerator.Current;
            var target = GetPage(newIndex);
            // An out-of-range newIndex, no current page, or a move onto itself does nothing.
            if (page == null || target == null || target == page)
            {
                return;
            }
            // The target's position among all children, not its page index, is what the view moves
            // to.
            _view.MoveChild(page, _view.IndexOf(target));
            PageMoved?.Invoke(this, page);
        }

        public void Clear()
        {
            // Pages is a fresh copy, so removing children in the loop does not change the list
            // being enumerated.
            foreach (var page in Pages)
            {
                page.NameChanged -= PageNameChangedHandler;
                _view.RemoveChild(page);
                PageDeleted?.Invoke(this, page);
            }
        }

        private void InsertPage(Page page, int pageIndex)
        {
            var pages = Pages;
            // Maps the page index to a child index: with children [X, P1, P2], page index 1 gives
            // child index 2, before P2; an index outside the pages appends after all children.
            int childIndex = pageIndex >= 0 && pageIndex < pages.Count ? _view.IndexOf(pages[pageIndex]) : _view.Children.Count;
            _view.InsertChild(page, childIndex);
            page.NameChanged += PageNameChangedHandler;
            PageAdded?.Invoke(this, page);
        }

        private string GetUniquePageName()
        {
            var names = new HashSet<string>(Pages.Select(page => page.DisplayName));
            // Counting starts at pages + 1: with "Page 1" and "Page 3" it tries "Page 3", finds it
            // taken, then returns "Page 4".
            int number = Pages.Count + 1;
            while (names.Contains("Page " + number))
            {
                number++;
            }
            return "Page " + number;
        }

        private void PageNameChangedHandler(Page page)
        {
            PageNameChanged?.Invoke(this, page);
        }
    }
}
