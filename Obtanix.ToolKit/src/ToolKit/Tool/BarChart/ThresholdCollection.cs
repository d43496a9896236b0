using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Typed wrapper over CollectionBase for Threshold items that raises its own ListChanged event.
    /// Threshold edits arrive as ItemChanged, additions as ItemAdded, removals as ItemDeleted, and
    /// Clear as Reset. Items must be exactly of type Threshold.
    /// </summary>
    public class ThresholdCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// A delegate to shadow the base 'OnListChanged' event
        /// </summary>
        public delegate void ThresholdListChangedEventHandler(object sender, ListChangedEventArgs e);

        /// <summary>
        /// A delegate for events for this collection.
        /// </summary>
        private ThresholdListChangedEventHandler _onListChanged;


        /// <summary>
        /// Constructor
        /// </summary>
        public ThresholdCollection()
        {
        }


        /// <summary>
        /// The collection items that this Collection class is wrapping.
        /// </summary>
        public Threshold this[int index]
        {
            get
            {
                return (Threshold)List[index];
            }
            set
            {
                // The replaced threshold is unsubscribed, so its later edits are not reported here.
                Threshold oldValue = (Threshold)List[index];
                value.ThresholdChanged += new Action<Threshold>(ThresholdChanged);
                List[index] = value;
                oldValue.ThresholdChanged -= new Action<Threshold>(ThresholdChanged);
            }
        }

        /// <summary>
        /// Autoimplement the ListChanged event
        /// </summary>
        public event ThresholdListChangedEventHandler ListChanged
        {
            add
            {
                _onListChanged += value;
            }
            remove
            {
                _onListChanged -= value;
            }
        }

        /// <summary>
        /// Adds an object to the end of the Collection.
        /// </summary>
        /// <param name="value">The object to be added to the end of the Collection. The value can be null.</param>
        /// <returns>The Collection index at which the value has been added.</returns>
        public int Add(Threshold value)
        {
            // Subscribing here turns later threshold edits into ItemChanged events for listeners.
            // Because this runs before the type checks, a null value throws here, whatever the
            // summary says.
            value.ThresholdChanged += new Action<Threshold>(ThresholdChanged);

            // CollectionBase runs OnValidate and OnInsert before storing the value and
            // OnInsertComplete after it, so listeners see ItemAdded once the threshold is already
            // in the list.
            return List.Add(value);
        }

        /// <summary>
        /// Searches for an element in the Collection.
        /// </summary>
        /// <param name="value">The object to locate in the Collection. It can be null.</param>
        /// <returns>The index of the value, -1 if value is not found in the Collection.</returns>
        public int IndexOf(Threshold value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The object to insert. The value can be null.</param>
        public void Insert(int index, Threshold value)
        {
            value.ThresholdChanged += new Action<Threshold>(ThresholdChanged);
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the System.Collections.CollectionBase.
        /// </summary>
        /// <param name="value">The object to remove from the System.Collections.CollectionBase. The value can be null.</param>
        public void Remove(Threshold value)
        {
            // Removing a newly built delegate works because delegate equality compares target and
            // method. RemoveAt skips this method, so a threshold removed that way keeps its
            // subscription.
            value.ThresholdChanged -= new Action<Threshold>(ThresholdChanged);
            List.Remove(value);
        }

        /// <summary>
        /// Determines whether an element is a member of the Collection.
        /// </summary>
        /// <param name="value">The object to locate in the Collection. The value can be null.</param>
        /// <returns>true if the value is found in the Collection, otherwise false.</returns>
        public bool Contains(Threshold value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// When a threshold changes tell the editor.
        /// </summary>
        /// <param name="threshold"></param>
        internal void ThresholdChanged(Threshold threshold)
        {
            OnListChanged(new ListChangedEventArgs(System.ComponentModel.ListChangedType.ItemChanged, threshold));
        }

        /// <summary>
        /// Validates value and sets it as the i-th element of the collection.
        /// The inserted value must not be null.
        /// </summary>
        /// <param name="index">Index at which to insert the element.</param>
        /// <param name="value">The element to insert.</param>
        protected override void OnInsert(int index, object value)
        {
            if (value.GetType() != typeof(Threshold))
            {
                throw new ArgumentException("value must be of type Threshold.", "value");
            }
        }

        /// <summary>
        /// Validates value before it is removed from the collection.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != typeof(Threshold))
            {
                throw new ArgumentException("value must be of type Threshold.", "value");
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
            if (newValue.GetType() != typeof(Threshold))
            {
                throw new ArgumentException("newValue must be of type Threshold.", "newValue");
            }
        }

        /// <summary>
        /// Makes sure that the object is a Threshold
        /// </summary>
        /// <param name="value"></param>
        protected override void OnValidate(object value)
        {
            // The check compares exact types, so subclasses are rejected. Null throws
            // NullReferenceException from GetType rather than ArgumentException.
            if (value.GetType() != typeof(Threshold))
            {
                throw new ArgumentException("value must be of type Threshold.", "value");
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
            // Fired after the threshold has left this list.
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
        /// Order is ignored: [A, B] equals [B, A]. The counts must match, and every threshold here
        /// must be found in the other collection.
        /// </summary>
        public override bool Equals(object obj)
        {
            ThresholdCollection collection = obj as ThresholdCollection;

            if ((collection == null) ||
                (List.Count != collection.List.Count))
            {
                return false;
            }

            foreach (Threshold threshold in List)
            {
                if (!collection.List.Contains(threshold))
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
