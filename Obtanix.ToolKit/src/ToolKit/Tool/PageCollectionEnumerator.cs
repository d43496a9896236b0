/*
 * Steps back and forth through a PageCollection while remembering one current page, and raises
 * CurrentChanged every time that page is set. Every lookup asks the collection about the
 * neighbours of the current page, so the collection alone decides the order. MoveNext and
 * MovePrevious change the page only when a neighbour exists. The Peek and Has methods only ask
 * about neighbours and never move. The page starts as null, and Reset and Dispose set it back to
 * null, which also fires the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    public class PageCollectionEnumerator : IEnumerator<Page>
    {
        private readonly PageCollection _pageCollection;
        private Page _currentPage;
        public event Action<Page> CurrentChanged;

        public PageCollectionEnumerator(PageCollection pageCollection)
        {
            _pageCollection = pageCollection;
            _currentPage = null;
        }

        public int PageIndex
        {
            get
            {
                // The index is looked up again on every read, so it always matches the
                // collection's current order.
                return _pageCollection.GetIndexOf(_currentPage);
            }
        }

        public void Reset()
        {
            // Setting the page through the property tells listeners that the page is now null.
            Current = null;
        }

        object IEnumerator.Current
        {
            get { return _currentPage; }
        }

        public Page Current
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                // A null event means nobody has subscribed, so the page is stored without any
                // notice.
                if (CurrentChanged != null)
                {
                    CurrentChanged(_currentPage);
                }
            }
        }

        public bool MoveNext()
        {
            Page nextPage = _pageCollection.GetNextPage(_currentPage);
            if( nextPage != null )
            {
                Current = nextPage;
            }
            // At either end the current page and the event are left alone, and the caller just
            // gets false.
            return nextPage != null;
        }

        public bool MovePrevious()
        {
            Page previousPage = _pageCollection.GetPreviousPage(_currentPage);
            if (previousPage != null)
            {
                Current = previousPage;
            }
            return previousPage != null;
        }

        public Object PeekNext()
        {
            // This returns the page MoveNext would go to, but it does not change Current or raise
            // the event.
            return _pageCollection.GetNextPage(_currentPage);
        }

        public Object PeekPrevious()
        {
            return _pageCollection.GetPreviousPage(_currentPage);
        }

        public bool HasNext()
        {
            return _pageCollection.HasNext(_currentPage);
        }

        public bool HasPrevious()
        {
            return _pageCollection.HasPrevious(_currentPage);
        }

        void IDisposable.Dispose()
        {
            // This goes through the setter too, so subscribers see null when the enumerator is
            // disposed.
            Current = null;
        }
    }
}
