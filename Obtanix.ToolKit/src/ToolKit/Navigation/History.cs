/*
 * Keeps a browser-style navigation history of IHistoryItem entries: a current item, back and
 * forward stacks, and a newest-first list of every added entry. Each collection exists twice, as a
 * full copy and as a filtered copy that CreateFilteredHistories rebuilds from it with a caller's
 * predicate. The array properties and the step checks read only the filtered copies. ReverseOne
 * and AdvanceOne move the current item between the stacks and set a flag, so the Add that follows,
 * which reports the item just reached, leaves the stacks alone.
 */
namespace Obtanix.ToolKit.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides a historical cache of IHistoryItems.
    /// </summary>
    public partial class History : IDisposable
    {
        private const int MaxPageHistoryCount = 100;
        /// <summary>
        /// Back and forward stacks keep the most recent entry on top; the entire-history lists keep
        /// the newest entry at index 0, because AddToHistory inserts at the front.
        /// </summary>
        private Stack<IHistoryItem> _fullBackHistory = new Stack<IHistoryItem>();
        private Stack<IHistoryItem> _filteredBackHistory = new Stack<IHistoryItem>();
        private Stack<IHistoryItem> _fullForwardHistory = new Stack<IHistoryItem>();
        private Stack<IHistoryItem> _filteredForwardHistory = new Stack<IHistoryItem>();
        private List<IHistoryItem> _fullEntireHistory = new List<IHistoryItem>();
        private List<IHistoryItem> _filteredEntireHistory = new List<IHistoryItem>();
        /// <summary>
        /// The item being shown; it sits in neither back nor forward stack, and is null before the
        /// first Add and after Clear or removing it.
        /// </summary>
        private IHistoryItem _currentHistoryItem;
        private bool _isRecentNavigation;

        public delegate void HistoryChangedDelegate(History history, IHistoryItem changed);

        public void Dispose()
        {
            this.Clear();
        }

        private bool HasBackwardHistory => this._filteredBackHistory.Count > 0;

        private bool HasForwardHistory => this._filteredForwardHistory.Count > 0;

        /// <summary>
        /// Records that historyItem is now shown; a null item is ignored without raising an event.
        /// </summary>
        internal void Add(IHistoryItem historyItem)
        {
            if (historyItem is null)
            {
                return;
            }

            // Every non-null Add lands in the entire-history lists, even one that only confirms a
            // back or forward step, so one item can appear there more than once.
            this.AddToHistory(historyItem);

            // A preceding ReverseOne or AdvanceOne already made this item current and arranged the
            // stacks; clearing the flag limits this path to that one Add.
            if (this._isRecentNavigation)
            {
                this._isRecentNavigation = false;
                this.HistoryAdded?.Invoke(this, historyItem);
                return;
            }

            // A fresh visit drops all forward entries: after A, B, back to A, then C, B can no
            // longer be reached by advancing.
            this._fullForwardHistory.Clear();
            this._filteredForwardHistory.Clear();

            if (this._currentHistoryItem != null)
            {
                this._fullBackHistory.Push(this._currentHistoryItem);
                this._filteredBackHistory.Push(this._currentHistoryItem);
            }

            this._currentHistoryItem = historyItem;
            this.HistoryAdded?.Invoke(this, historyItem);
        }

        /// <summary>
        /// Takes out one occurrence of historyItem from each stack and list holding it (the one
        /// nearest the top or front), forgets it if current, and raises HistoryDeleted even when
        /// nothing was found.
        /// </summary>
        internal void Remove(IHistoryItem historyItem)
        {
            if (this._fullBackHistory.Contains(historyItem))
            {
                this.RemoveFromHistory(historyItem, this._fullBackHistory);
            }

            if (this._fullForwardHistory.Contains(historyItem))
            {
                this.RemoveFromHistory(historyItem, this._fullForwardHistory);
            }

            if (this._fullEntireHistory.Contains(historyItem))
            {
                this._fullEntireHistory.Remove(historyItem);
            }

            if (this._filteredBackHistory.Contains(historyItem))
            {
                this.RemoveFromHistory(historyItem, this._filteredBackHistory);
            }

            if (this._filteredForwardHistory.Contains(historyItem))
            {
                this.RemoveFromHistory(historyItem, this._filteredForwardHistory);
            }

            if (this._filteredEntireHistory.Contains(historyItem))
            {
                this._filteredEntireHistory.Remove(historyItem);
            }

            if (this._currentHistoryItem == historyItem)
            {
                this._currentHistoryItem = null;
            }

            this.HistoryDeleted?.Invoke(this, historyItem);
        }

        /// <summary>
        /// Rebuilds the filtered collections from the full ones, keeping their order and only the
        /// entries the predicate accepts; the current item is untouched.
        /// </summary>
        internal void CreateFilteredHistories(Func<IHistoryItem, bool> includeHistoryItem)
        {
            this.CreateFilteredHistoryStack(includeHistoryItem, this._filteredBackHistory, this._fullBackHistory);
            this.CreateFilteredHistoryStack(includeHistoryItem, this._filteredForwardHistory, this._fullForwardHistory);

            this._filteredEntireHistory.Clear();
            foreach (var historyItem in this._fullEntireHistory)
            {
                if (includeHistoryItem(historyItem))
                {
                    this._filteredEntireHistory.Add(historyItem);
                }
            }
        }

        internal IHistoryItem[] BackwardHistory => this._filteredBackHistory.ToArray();

        internal IHistoryItem[] ForwardHistory => this._filteredForwardHistory.ToArray();

        internal IHistoryItem[] EntireHistory => this._filteredEntireHistory.ToArray();

        /// <summary>
        /// Steps back one filtered entry and returns the new current item, or null with nothing
        /// changed when the filtered back stack is empty.
        /// </summary>
        internal IHistoryItem ReverseOne()
        {
            if (!this.HasBackwardHistory)
            {
                return null;
            }

            this._fullForwardHistory.Push(this._currentHistoryItem);
            this._filteredForwardHistory.Push(this._currentHistoryItem);
            this._currentHistoryItem = this._filteredBackHistory.Pop();
            // The full back stack can hold entries the filter hid above the new current item;
            // popping down to and including it drops them. Example: full C(hidden), B, A top
            // first, filtered B, A; stepping back to B leaves the full stack as A.
            this.PopToItem(this._fullBackHistory);
            // Marks the step so the following Add does not clear forward history.
            this._isRecentNavigation = true;
            return this._currentHistoryItem;
        }

        internal IHistoryItem AdvanceOne()
        {
            if (!this.HasForwardHistory)
            {
                return null;
            }

            this._fullBackHistory.Push(this._currentHistoryItem);
            this._filteredBackHistory.Push(this._currentHistoryItem);
            this._currentHistoryItem = this._filteredForwardHistory.Pop();
            this.PopToItem(this._fullForwardHistory);
            this._isRecentNavigation = true;
            return this._currentHistoryItem;
        }

        /// <summary>
        /// Jumps to the entry with historyGuid by repeated single steps, which keeps both stack
        /// sets in step and leaves the navigation flag set.
        /// </summary>
        internal IHistoryItem NavigateToRecentHistoryItem(Guid historyGuid)
        {
            // The one-based index counts from the top, so it equals the number of steps: filtered
            // back stack B, A and the guid of A give 2, so ReverseOne runs twice.
            int itemIndex = this.GetOneBasedItemIndexFromHistory(historyGuid, this._filteredBackHistory);
            if (itemIndex > -1)
            {
                for (var i = 0; i < itemIndex; i++)
                {
                    this.ReverseOne();
                }
                return this._currentHistoryItem;
            }

            itemIndex = this.GetOneBasedItemIndexFromHistory(historyGuid, this._filteredForwardHistory);
            if (itemIndex > -1)
            {
                for (var i = 0; i < itemIndex; i++)
                {
                    this.AdvanceOne();
                }
                return this._currentHistoryItem;
            }

            // Found in neither stack: nothing moves, the next Add counts as a fresh visit, and the
            // filtered entire history is searched, giving null if absent.
            this._isRecentNavigation = false;
            return this._filteredEntireHistory.FirstOrDefault(item => item.Guid.Equals(historyGuid));
        }

        internal IHistoryItem GetHistoryItem(Guid historyGuid)
        {
            var itemIndex = this.GetOneBasedItemIndexFromHistory(historyGuid, this._filteredEntireHistory);
            // A miss returns -1, which fails this check; a hit is turned back into a zero-based
            // index.
            if (itemIndex > 0)
            {
                return this._filteredEntireHistory[itemIndex - 1];
            }

            return null;
        }

        /// <summary>
        /// Disposes and empties every stack and list but skips the current item in the lists and
        /// keeps the field, so Clear disposes it separately.
        /// </summary>
        internal void Reset()
        {
            foreach (var history in this._fullBackHistory)
            {
                history.Dispose();
            }

            foreach (var history in this._filteredBackHistory)
            {
                history.Dispose();
            }

            foreach (var history in this._fullForwardHistory)
            {
                history.Dispose();
            }

            foreach (var history in this._filteredForwardHistory)
            {
                history.Dispose();
            }

            foreach (var history in this._fullEntireHistory)
            {
                if (history != this._currentHistoryItem)
                {
                    history.Dispose();
                }
            }

            foreach (var history in this._filteredEntireHistory)
            {
                if (history != this._currentHistoryItem)
                {
                    history.Dispose();
                }
            }

            this._fullBackHistory.Clear();
            this._filteredBackHistory.Clear();
            this._fullForwardHistory.Clear();
            this._filteredForwardHistory.Clear();
            this._fullEntireHistory.Clear();
            this._filteredEntireHistory.Clear();
        }

        internal void Clear()
        {
            this.Reset();
            this._currentHistoryItem?.Dispose();
            this._currentHistoryItem = null;
            this.HistoryCleared?.Invoke(this, null);
        }

        /// <summary>
        /// Position counts from 1 in enumeration order (top first for a stack, front first for a
        /// list); -1 means no Guid matched.
        /// </summary>
        private int GetOneBasedItemIndexFromHistory(Guid guid, IEnumerable<IHistoryItem> history)
        {
            int itemIndex = 1;
            foreach (var item in history)
            {
                if (item.Guid.Equals(guid))
                {
                    return itemIndex;
                }
                itemIndex++;
            }
            return -1;
        }

        private void AddToHistory(IHistoryItem historyItem)
        {
            this._fullEntireHistory.Insert(0, historyItem);
            this._filteredEntireHistory.Insert(0, historyItem);
        }

        /// <summary>
        /// Moves entries to a temporary stack until historyItem is reached, discards it and pushes
        /// the rest back, keeping their order; the item must be present, since popping an empty
        /// stack throws.
        /// </summary>
        private void RemoveFromHistory(IHistoryItem historyItem, Stack<IHistoryItem> historyStack)
        {
            var tempHistoryStack = new Stack<IHistoryItem>();

            do
            {
                tempHistoryStack.Push(historyStack.Pop());
            } while (!tempHistoryStack.Peek().Equals(historyItem));

            tempHistoryStack.Pop();
            while (tempHistoryStack.Count > 0)
            {
                historyStack.Push(tempHistoryStack.Pop());
            }
        }

        /// <summary>
        /// Pops everything above the current item, then the item itself; it must be in the stack,
        /// or Peek throws once the stack is empty.
        /// </summary>
        private void PopToItem(Stack<IHistoryItem> historyStack)
        {
            while (historyStack.Peek() != this._currentHistoryItem)
            {
                historyStack.Pop();
            }

            historyStack.Pop();
        }

        private void CreateFilteredHistoryStack(Func<IHistoryItem, bool> includeHistoryItem, Stack<IHistoryItem> filteredHistoryStack, Stack<IHistoryItem> fullHistoryStack)
        {
            filteredHistoryStack.Clear();

            // Reverse yields the full stack bottom first, so pushing matches in that order keeps
            // the full stack's order.
            foreach (var historyItem in fullHistoryStack.Reverse())
            {
                if (includeHistoryItem(historyItem))
                {
                    filteredHistoryStack.Push(historyItem);
                }
            }
        }
    }
}
