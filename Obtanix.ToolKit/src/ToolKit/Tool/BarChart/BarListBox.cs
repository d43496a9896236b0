using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// A listbox to use for the barchart.
    /// </summary>
    [Serializable]
    public class BarListBox : ListBox, ISerializable
    {
        /// <summary>
        /// Bar collection that has all the properties for the listbox items.
        /// </summary>
        private BarCollection _barCollection = new BarCollection();


        /// <summary>
        /// Constructor.
        /// </summary>
        public BarListBox()
        {
            // Default to owner draw.
            base.DrawMode = DrawMode.OwnerDrawFixed;
            // Single selection is required, since SelectedItem and the move methods work on
            // exactly one bar.
            base.SelectionMode = SelectionMode.One;
        }

        /// <summary>
        /// Implementation of ISerializable.  We only need the base classes data.
        /// </summary>
        /// <param name="info">Serialization info object</param>
        /// <param name="context">Streaming context</param>
        public void GetObjectData(SerializationInfo info,
            StreamingContext context)
        {
        }

        /// <summary>
        /// Deserialization constructor.  We only need the base classes' data.
        /// </summary>
        /// <param name="info">Serialization info object</param>
        /// <param name="context">Streaming context</param>
        private BarListBox(SerializationInfo info, StreamingContext context)
            : this()
        {
        }

        /// <summary>
        /// clean up.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            //Check to see if Dispose has already been called.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Unsubscribing stops a collection that outlives this control from calling
                    // into it after disposal.
                    _barCollection.ListChanged -= _barCollection_ListChanged;
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Change the default value so we always have an owner drawn list box, even
        /// at design time.
        /// </summary>
        [DefaultValue(DrawMode.OwnerDrawFixed)]
        public override DrawMode DrawMode
        {
            // The override exists only for the DefaultValue attribute, so the designer does not
            // write OwnerDrawFixed into generated code.
            get { return base.DrawMode; }
            set { base.DrawMode = value; }
        }

        /// <summary>
        /// Change the default selection mode to always only allow one selection, even
        /// at design time.
        /// </summary>
        [DefaultValue(SelectionMode.One)]
        public override SelectionMode SelectionMode
        {
            get { return base.SelectionMode; }
            set { base.SelectionMode = value; }
        }

        /// <summary>
        /// The bar collection that we display as items in the list box.  We
        /// subscribe to the ListChanged event so that we can reflect the
        /// changes into the list box.
        /// </summary>
        public BarCollection Items
        {
            get { return _barCollection; }
            set
            {
                // Detach from the old collection before swapping, or its changes would keep
                // reaching this list. The value must not be null, because the rebuild enumerates
                // it.
                _barCollection.ListChanged -= _barCollection_ListChanged;
                _barCollection = value;

                ResetBaseList();

                _barCollection.ListChanged += _barCollection_ListChanged;
            }
        }

        /// <summary>
        /// Get/set the selected item.  The items are known to be of the
        /// type Bar.
        /// </summary>
        public Bar SelectedItem
        {
            // Returns null when nothing is selected. This member hides the base SelectedItem and
            // does not override it.
            get { return base.SelectedItem as Bar; }
            set { base.SelectedItem = value; }
        }

        /// <summary>
        /// Move the currently selected item up one in the list box.
        /// </summary>
        public void MoveSelectedItemUp()
        {
            // An index of 0 or -1 (no selection) leaves the list unchanged.
            int index = _barCollection.IndexOf(this.SelectedItem);

            if (index > 0)
            {
                // RemoveAt and Insert keep the bar's change subscription, which Remove and Add
                // would drop and re-add. RemoveAt raises ItemDeleted, which can shift the
                // selection, and Insert raises ItemAdded, which appends the bar to the end of the
                // displayed list.
                Bar item = _barCollection[index];

                // Remove the item we want to move and the
                // insert it one spot earlier.
                _barCollection.RemoveAt(index);
                _barCollection.Insert(index - 1, item);

                // The events above leave the displayed order wrong. With [A, B, C], moving C up
                // gives the collection [A, C, B] while the list shows [A, B, C]. The rebuild fixes
                // the order, and the line below reselects C at index 1.
                ResetBaseList();

                // Make sure our item is still selected after
                // we move it.
                SelectedIndex = index - 1;
            }
        }

        /// <summary>
        /// Move the currently selected item down one in the list box.
        /// </summary>
        public void MoveSelectedItemDown()
        {
            int index = _barCollection.IndexOf(this.SelectedItem);

            // The last bar stays where it is.
            if (index < _barCollection.Count - 1)
            {
                Bar item = _barCollection[index];

                // Remove the item we want to move and the
                // insert it one spot later.
                _barCollection.RemoveAt(index);
                _barCollection.Insert(index + 1, item);

                // Same reasoning as in MoveSelectedItemUp: ItemAdded appended the bar, so the list
                // is rebuilt from collection order before reselecting.
                ResetBaseList();

                // Make sure our item is still selected after
                // we move it.
                SelectedIndex = index + 1;
            }
        }

        /// <summary>
        /// Make sure we have a selected item when we receive
        /// focus.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            // Selecting the first bar on entry gives the property grid and the buttons something
            // to act on.
            if ((SelectedIndex < 0) && (base.Items.Count > 0))
            {
                SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Capture right mouse clicks so that they will first select
        /// the item that is right-clicked on before any context menu
        /// is displayed.
        /// </summary>
        /// <param name="e">Event args</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint returns ListBox.NoMatches (-1) below the last item, so a
                // right-click on empty space clears the selection.
                SelectedIndex = IndexFromPoint(new Point(e.X, e.Y));
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Draw the item that was requested by the system when
        /// we are set to be owner drawn.
        /// </summary>
        /// <param name="e">Event args.  Requests the draw of
        /// an item
        /// </param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            // Items here is the bar collection, not base.Items. During a change the two can
            // briefly differ in length, and the draw request may be for an index the collection no
            // longer has.
            if ((e.Index < 0) || (e.Index >= Items.Count))
            {
                return;
            }

            //We reassign the background & focus event handlers to reflect
            //any user changes
            e.DrawBackground();
            e.DrawFocusRectangle();

            Bar bar = Items[e.Index];

            Brush brush = ((e.State & DrawItemState.Selected) == 0) ?
                            SystemBrushes.WindowText : SystemBrushes.HighlightText;

            if (bar.ParameterDoesNotExist)
            {
                // The error icon is a square inset one pixel and sized from the row height. With a
                // 13 px row it is 10x10 at X+1, and the label starts at X+14.
                Rectangle imageLocation = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);
                e.Graphics.DrawImage(Resources.Error, imageLocation);
                e.Graphics.DrawString(bar.Label.ToString(), e.Font, brush, imageLocation.Right + 3, e.Bounds.Y);
            }
            else
            {
                e.Graphics.DrawString(bar.Label.ToString(), e.Font, brush, e.Bounds.X, e.Bounds.Y);
            }
        }

        /// <summary>
        /// Copy the items from the bar collection into the base class list of items.
        /// This method is called when the bar collection has changed and we need a
        /// fresh copy.
        /// </summary>
        private void ResetBaseList()
        {
            // Rebuilds from the collection's order. No selection is kept, so callers reselect
            // afterwards when they need to.
            base.Items.Clear();
            foreach (Bar bar in _barCollection)
            {
                base.Items.Add(bar);
            }
        }

        /// <summary>
        /// The bar collection has changed.  Update our view of that collection.
        /// </summary>
        /// <param name="sender">The collection that changed</param>
        /// <param name="e">The nature of the change.</param>
        private void _barCollection_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                // Always appends, even when the collection inserted at an earlier index. Callers
                // that use Insert must rebuild afterwards.
                case ListChangedType.ItemAdded:
                    // We only get one item at a time.  Add it to the
                    // end of the list.
                    base.Items.Add(e.BarItem);
                    // Select the newly added item.
                    SelectedItem = e.BarItem;
                    break;
                case ListChangedType.ItemChanged:
                    // We dont add or remove items, just handle a change to an
                    // existing item.
                    // Called by the collection when an item changed.  Cause a redraw
                    // so that the user will see the change.  We cant updated just this
                    // one item, since it might be more than one line.
                    this.Invalidate();
                    break;
                case ListChangedType.ItemDeleted:
                    // The new selection is chosen while the bar is still listed, so its index is
                    // valid. Deleting index 0 of [A, B, C] selects B, which becomes index 0 once A
                    // is removed. Deleting the only bar gives index -1, which clears the
                    // selection.
                    if (ReferenceEquals(e.BarItem, this.SelectedItem))
                    {
                        // If the selected item is being deleted then reselect
                        // something else.
                        int index = base.Items.IndexOf(e.BarItem);

                        if ((index == 0) && (base.Items.Count > 1))
                        {
                            // If its the first item then choose the second item
                            SelectedIndex = 1;
                        }
                        else
                        {
                            // Otherwise chose the previous one
                            SelectedIndex = index - 1;
                        }
                    }

                    // Someone deleted an item.  Update the listbox.
                    base.Items.Remove(e.BarItem);

                    break;
                case ListChangedType.Reset:
                    // The complete list changed.  Just reset its contents.
                    ResetBaseList();
                    break;
                case ListChangedType.ItemMoved:
                    // Someone moved an item.  Reset the list
                    ResetBaseList();
                    break;
            }
        }
    }
}
