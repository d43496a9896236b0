using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// Strongly typed collection of Plot items.
    /// </summary>
    public class PlotCollection : Collection<Plot>
    {
        internal delegate void PlotListChangedEventHandler(object sender, PlotListChangedEventArgs e);
        private PlotListChangedEventHandler _onListChanged;
        internal event PlotListChangedEventHandler ListChanged { add { _onListChanged += value; } remove { _onListChanged -= value; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotCollection"/> class.
        /// </summary>
        public PlotCollection()
        {
        }

        /// <summary>
        /// Appends the specified collection of plots to this collection.
        /// </summary>
        /// <param name="other">The other plot collection to append to this one.</param>
        internal void Add(PlotCollection other)
        {
            // Each plot goes through InsertItem, so each one is hooked and reported with its own
            // ItemAdded event.
            foreach (var v in other) { Add(v); }
        }

        internal void PlotChanged(Plot plot)
        {
            // A change to a plot in place is reported with the same plot as both the new and the
            // old item.
            OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemChanged, plot, plot));
        }

        /// <summary>
        /// Clears the items.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // Reset carries no items, so listeners must rebuild from the collection itself.
            OnListChanged(new PlotListChangedEventArgs(ListChangedType.Reset, null, null));
        }

        /// <summary>
        /// Inserts the item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, Plot item)
        {
            // The base insert runs first, so a bad index throws before a handler is attached or an
            // event is raised.
            base.InsertItem(index, item);
            item.PlotChanged += PlotChanged;
            OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemAdded, item, null));
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="index">The index.</param>
        protected override void RemoveItem(int index)
        {
            // Read the item before removing it, because the index no longer refers to it
            // afterwards.
            var item = this[index];
            base.RemoveItem(index);
            // Detach so that later changes to a removed plot raise no list events.
            item.PlotChanged -= PlotChanged;
            OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemDeleted, item));
        }

        /// <summary>
        /// Sets the item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void SetItem(int index, Plot item)
        {
            // Capture the replaced plot so that its handler can be detached; either slot may be
            // null.
            var oldItem = this[index];
            base.SetItem(index, item);
            if (oldItem != null) { oldItem.PlotChanged -= PlotChanged; }
            if (item != null) { item.PlotChanged += PlotChanged; }
            OnListChanged(new PlotListChangedEventArgs(ListChangedType.ItemChanged, item, oldItem));
        }

        private void OnListChanged(PlotListChangedEventArgs ev)
        {
            // By the time listeners run, the change has already been applied, so a failing
            // listener cannot undo it.
            if (_onListChanged != null)
            {
                // put it in a try/catch because we have no idea what they are doing with this handler
                try { _onListChanged(this, ev); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Comparison ignores order and checks membership only. For example, {a, a, b} and {a,
            // b, b} have equal counts and every plot of one is in the other, so they compare
            // equal.
            PlotCollection pc = obj as PlotCollection;
            if ((null == pc) || (Count != pc.Count))
            { return false; }
            foreach (Plot plot in this)
            {
                if (!pc.Contains(plot))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal bool AnyPlotsEnabled
        {
            get
            {
                // An empty collection gives false.
                foreach (var v in this)
                {
                    if (v.State == PlotState.Enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
