using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Typed wrapper over CollectionBase that raises its own ListChanged event. Bar edits arrive as
    /// ItemChanged, additions as ItemAdded, removals as ItemDeleted, and Clear as Reset. Items must
    /// be exactly of type Bar.
    /// </summary>
    public class BarCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// A delegate to shadow the base 'OnListChanged' event
        /// </summary>
        public delegate void BarListChangedEventHandler(object sender, ListChangedEventArgs e);

        /// <summary>
        /// A delegate for events for this collection.
        /// </summary>
        private BarListChangedEventHandler _onListChanged;


        /// <summary>
        /// Constructor
        /// </summary>
        public BarCollection()
        {
        }


        /// <summary>
        /// The collection items that this Collection class is wrapping.
        /// </summary>
        public Bar this[int index]
        {
            get
            {
                return (Bar)this.List[index];
            }
            set
            {
                this.List[index] = value;
            }
        }

        /// <summary>
        /// Autoimplement the ListChanged event
        /// </summary>
        public event BarListChangedEventHandler ListChanged
        {
            add
            {
                this._onListChanged += value;
            }
            remove
            {
                this._onListChanged -= value;
            }
        }

        /// <summary>
        /// Adds an object to the end of the Collection.
        /// </summary>
        /// <param name="value">The object to be added to the end of the Collection. The value can be null.</param>
        /// <returns>The Collection index at which the value has been added.</returns>
        public int Add(Bar value)
        {
            // Subscribing here lets edits made to the bar, for example in the property grid, come
            // back as ItemChanged events. Because this runs before the type checks, a null value
            // throws here, whatever the summary says.
            value.BarChanged += new Action<Bar>(BarChanged);

            // CollectionBase runs OnValidate and OnInsert before storing the value and
            // OnInsertComplete after it, so listeners see ItemAdded once the bar is already in the
            // list.
            return this.List.Add(value);
        }

        /// <summary>
        /// Searches for an element in the Collection.
        /// </summary>
        /// <param name="value">The object to locate in the Collection. It can be null.</param>
        /// <returns>The index of the value, -1 if value is not found in the Collection.</returns>
        public int IndexOf(Bar value)
        {
            return this.List.IndexOf(value);
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The object to insert. The value can be null.</param>
        public void Insert(int index, Bar value)
        {
            this.List.Insert(index, value);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the System.Collections.CollectionBase.
        /// </summary>
        /// <param name="value">The object to remove from the System.Collections.CollectionBase. The value can be null.</param>
        public void Remove(Bar value)
        {
            // Removing a newly built delegate works because delegate equality compares target and
            // method, not the instance.
            value.BarChanged -= new Action<Bar>(BarChanged);

            // RemoveAt goes straight to the list and skips this method. A bar moved with RemoveAt
            // and Insert therefore keeps its BarChanged subscription.
            this.List.Remove(value);
        }

        /// <summary>
        /// Determines whether an element is a member of the Collection.
        /// </summary>
        /// <param name="value">The object to locate in the Collection. The value can be null.</param>
        /// <returns>true if the value is found in the Collection, otherwise false.</returns>
        public bool Contains(Bar value)
        {
            return this.List.Contains(value);
        }

        /// <summary>
        /// When a Bar changes tell the editor.
        /// </summary>
        /// <param name="bar"></param>
        internal void BarChanged(Bar bar)
        {
            OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemChanged, bar));
        }

        /// <summary>
        /// Validates value and sets it as the i-th element of the collection.
        /// The inserted value must not be null.
        /// </summary>
        /// <param name="index">Index at which to insert the element.</param>
        /// <param name="value">The element to insert.</param>
        protected override void OnInsert(int index, object value)
        {
            if (value.GetType() != typeof(Bar))
            {
                throw new ArgumentException("value must be of type Bar.", "value");
            }
        }

        /// <summary>
        /// Validates value before it is removed from the collection.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != typeof(Bar))
            {
                throw new ArgumentException("value must be of type Bar.", "value");
            }
        }

        /// <summary>
        /// Validates value, setting it as an element of the collection.
        /// The value must not be null.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (newValue.GetType() != typeof(Bar))
            {
                throw new ArgumentException("newValue must be of type Bar.", "newValue");
            }
        }

        /// <summary>
        /// Makes sure that the object is a Bar
        /// </summary>
        /// <param name="value"></param>
        protected override void OnValidate(object value)
        {
            // The check compares exact types, so subclasses of Bar are rejected. Null throws
            // NullReferenceException from GetType rather than ArgumentException.
            if (value.GetType() != typeof(Bar))
            {
                throw new ArgumentException("value must be of type Bar.", "value");
            }
        }

        /// <summary>
        /// Update listBox
        /// </summary>
        protected override void OnClearComplete()
        {
            // Clear reports no item, so listeners have to rebuild from the whole collection.
            OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.Reset, null));
            base.OnClearComplete();
        }

        /// <summary>
        /// Update listBox
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected override void OnInsertComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemAdded, value));
            base.OnInsertComplete(index, value);
        }

        /// <summary>
        /// Update listBox
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected override void OnRemoveComplete(int index, object value)
        {
            // Fired after the bar has left this list. A listener that still holds its own copy can
            // look the bar up there.
            OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemDeleted, value));
            base.OnRemoveComplete(index, value);
        }

        /// <summary>
        /// Fire the OnListChange event
        /// </summary>
        /// <param name="ev"></param>
        private void OnListChanged(ListChangedEventArgs ev)
        {
            // Exceptions from listeners are swallowed, so a failing view cannot abort a change
            // that is already done. Delegates later in the chain than the one that threw are not
            // invoked for that event.
            if (_onListChanged != null)
            {
                //eat exceptions thrown by editors
                try
                {
                    _onListChanged(this, ev);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Order is ignored: [A, B] equals [B, A]. The counts must match, and every bar here must
        /// be found in the other collection.
        /// </summary>
        public override bool Equals(object obj)
        {
            BarCollection collection = obj as BarCollection;

            if ((collection == null) ||
                (this.List.Count != collection.List.Count))
            {
                return false;
            }

            foreach (Bar bar in this.List)
            {
                if (!collection.List.Contains(bar))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
