namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    #region Using Namespaces

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    using Obtanix.ToolKit.Tool.ListView;

    #endregion

    /// <summary>
    /// A collection of the view columns to display in the <see cref="Obtanix.ToolKit.Tool.EventStatusControl.ListView"/>
    /// </summary>
    [Editor(typeof(ViewColumnCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class ViewColumnCollection : List<ViewColumn>
    {
        #region Properties

        /// <summary>
        /// Occurs when a change has occured to the collection
        /// </summary>
        public event ListChangedEventHandler ListChanged;

        #endregion Properties

        /// <summary>
        /// Signals that that the list has changed
        /// </summary>
        /// <param name="e">The <see cref="T:System.ComponentModel.ListChangedEventArgs"/> that contains the event data.</param>
        private void SignalListChanged(ListChangedEventArgs e)
        {
            if (ListChanged != null)
            {
                ListChanged(this, e);
            }
        }

        /// <summary>
        /// Moves the specified <see cref="T:Obtanix.ToolKit.Tool.EventStatusControl.ViewColumn"/> to a new position in the collection
        /// </summary>
        /// <param name="index">The position to move from</param>
        /// <param name="increment">positive or negitive int to move by</param>
        /// <returns>True if the item was moved, false if not</returns>
        public bool Move(int index, int increment)
        {
            // The target slot must lie in 0..Count-1. For example, with Count 5, Move(4, 1)
            // targets 5, which is past 4, so it returns false and nothing changes. The source
            // index is not range-checked here; a bad source index throws from the indexer below.
            if (index + increment < 0 || index + increment > Count - 1)
            {
                return false;
            }

            ViewColumn column = this[index];

            // Calls base members so the column keeps its listeners and no Deleted or Added events
            // fire; one ItemMoved is raised instead. After removal there are Count-1 items, so
            // index+increment is always a valid insert slot. For example, [A,B,C] with Move(0, 2)
            // becomes [B,C] and then [B,C,A].
            base.RemoveAt(index);
            base.Insert(index + increment, column);

            // ListChangedEventArgs takes the new index first and the old index second.
            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.ItemMoved, index + increment, index));

            return true;
        }

        /// <summary>
        /// Adds listeners to the column to listen to property changes
        /// </summary>
        /// <param name="column">The column to listen to</param>
        private void AddColumnListeners(ViewColumn column)
        {
            column.HeaderTextChanged += new System.EventHandler(this.ColumnChanged);
            column.WidthChanged += new System.EventHandler(this.ColumnChanged);
            column.VisibleChanged += new System.EventHandler(this.ColumnChanged);
        }

        /// <summary>
        /// Removes listeners from the column
        /// </summary>
        /// <param name="column">The column to remove</param>
        private void RemoveColumnListeners(ViewColumn column)
        {
            column.HeaderTextChanged -= new System.EventHandler(this.ColumnChanged);
            column.WidthChanged -= new System.EventHandler(this.ColumnChanged);
            column.VisibleChanged -= new System.EventHandler(this.ColumnChanged);
        }

        /// <summary>
        /// Handler for column changed event
        /// </summary>
        /// <param name="sender">sender object of the event</param>
        /// <param name="e">event arguments</param>
        private void ColumnChanged(object sender, System.EventArgs e)
        {
            // A sender that is not a ViewColumn in this list is reported with index -1.
            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.ItemChanged, this.IndexOf(sender as ViewColumn)));
        }

        #region IList Members

        /// <summary>
        /// Adds the specified item to the collection
        /// </summary>
        /// <param name="index">Index in the collect to add the item</param>
        /// <param name="item">item to add</param>
        new public void Insert(int index, ViewColumn item)
        {
            // These members hide List<T> rather than override it. Calls made through a
            // List<ViewColumn> or IList reference skip listener wiring and ListChanged.
            base.Insert(index, item);
            this.AddColumnListeners(item);

            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// <param name="index">index of item to remove</param>
        new public void RemoveAt(int index)
        {
            // Unsubscribe before removing, while this[index] still refers to the column being
            // removed.
            this.RemoveColumnListeners(this[index]);
            base.RemoveAt(index);

            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        #endregion

        #region ICollection<ViewColumn> Members

        /// <summary>
        /// Adds the item to the end of the collection
        /// </summary>
        /// <param name="item">item to add</param>
        new public void Add(ViewColumn item)
        {
            base.Add(item);
            this.AddColumnListeners(item);

            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.ItemAdded, this.Count - 1));
        }

        /// <summary>
        /// Removes all items from the collection
        /// </summary>
        new public void Clear()
        {
            // Every column is unhooked before the list is emptied. Then one Reset with index -1 is
            // raised instead of a delete per item.
            foreach (ViewColumn column in this)
            {
                this.RemoveColumnListeners(column);
            }

            base.Clear();

            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Removes the specified column from the list
        /// </summary>
        /// <param name="item">item to remove</param>
        public new bool Remove(ViewColumn item)
        {
            // An absent item returns false and raises no event.
            if (!this.Contains(item))
            {
                return false;
            }

            // The index is captured before removal, because afterwards IndexOf would no longer
            // find the item.
            int index = this.IndexOf(item);
            this.RemoveColumnListeners(item);

            base.Remove(item);

            this.SignalListChanged(
                new ListChangedEventArgs(ListChangedType.ItemDeleted, index));

            return true;
        }

        #endregion
    }
}
