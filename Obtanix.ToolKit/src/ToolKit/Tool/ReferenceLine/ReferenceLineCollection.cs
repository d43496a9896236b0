using System;
using System.Collections;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    #region Delegates
    #endregion

    /// <summary>
    /// Typed list of ReferenceLine that reports adds, removes, clears and edits to its lines
    /// through ListChanged.
    /// </summary>
    public class ReferenceLineCollection : CollectionBase
    {
        /// <summary>
        /// Collection for storing referenceLines
        /// </summary>
        #region Constructors
        public ReferenceLineCollection()
        {
        }
        #endregion

        /// <summary>
        /// The referenceLine item.
        /// </summary>
        public ReferenceLine this[int index]
        {
            get { return (ReferenceLine)List[index]; }
            // Assignment passes through OnValidate and OnSet, so only exact ReferenceLine values
            // are stored.
            set
            {
                ReferenceLine oldValue = (ReferenceLine)List[index];
                List[index] = value;
                oldValue.ReferenceLineChanged -= ReferenceLineChanged;
                value.ReferenceLineChanged += ReferenceLineChanged;
            }
        }

        #region Events
        public delegate void ReferenceLineListChangedEventHandler(object sender, ListChangedEventArgs e);

        /// <summary>
        /// Single multicast field behind the explicit event accessors. It is null while nobody
        /// listens.
        /// </summary>
        ReferenceLineListChangedEventHandler _onListChanged;

        /// <summary>
        /// Notifies the program of changes in the configuration of the referenceLine list.
        /// </summary>
        public event ReferenceLineListChangedEventHandler ListChanged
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
        #endregion

        /// <summary>
        /// Adds an item to the end of this ArrayList.
        /// </summary>
        /// <param name="value">The referenceLine to add.</param>
        /// <returns>The index of the newly added item.</returns>
        public int Add(ReferenceLine value)
        {
            // Subscribing before adding lets later edits to the line come back as ItemChanged
            // events on this collection.
            value.ReferenceLineChanged += ReferenceLineChanged;
            return List.Add(value);
        }

        /// <summary>
        /// Returns the index of a specific referenceLine in this ArrayList.
        /// </summary>
        /// <param name="value">The referenceLine to locate.</param>
        /// <returns>The index of the referenceLine.</returns>
        public int IndexOf(ReferenceLine value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Inserts the specified referenceLine into this ArrayList at the specified index.
        /// </summary>
        /// <param name="index">The index location to insert the referenceLine.</param>
        /// <param name="value">The referenceLine to insert.</param>
        public void Insert(int index, ReferenceLine value)
        {
            value.ReferenceLineChanged += ReferenceLineChanged;
            List.Insert(index, value);
        }

        /// <summary>
        /// Reomves the specified referenceLine from this ArrayList.
        /// </summary>
        /// <param name="value">The referenceLine to remove.</param>
        public void Remove(ReferenceLine value)
        {
            // Unsubscribing first means a removed line no longer raises events here. A line that
            // is not in the list is still unsubscribed, then CollectionBase throws
            // ArgumentException.
            value.ReferenceLineChanged -= ReferenceLineChanged;
            List.Remove(value);
        }

        /// <summary>
        /// Determines whether a specific referenceLine is in this ArrayList.
        /// </summary>
        /// <param name="value">The referenceLine to locate.</param>
        /// <returns>True if the datum is in the collection, false otherwise.</returns>
        public bool Contains(ReferenceLine value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Notifies listeners that a referenceLine has been changed.
        /// </summary>
        internal void ReferenceLineChanged(ReferenceLine referenceLine)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, referenceLine));
        }

        #region Override Methods
        /// <summary>
        /// Performs additional custom processes when validating a value.
        /// </summary>
        /// <param name="value">The object to validate.</param>
        protected override void OnInsert(int index, object value)
        {
            // The GetType comparison accepts ReferenceLine itself only, not subclasses.
            if (value.GetType() != typeof(ReferenceLine))
            {
                throw new ArgumentException("value must be of type ReferenceLine.", "value");
            }
        }

        /// <summary>
        /// Performs additional custom processes when removing a value.
        /// </summary>
        /// <param name="value">The object to validate.</param>
        protected override void OnRemove(int index, object value)
        {
            if (value.GetType() != typeof(ReferenceLine))
            {
                throw new ArgumentException("value must be of type ReferenceLine.", "value");
            }
        }

        /// <summary>
        /// Performs additional custom processes when setting a value.
        /// </summary>
        /// <param name="index">The zero-based index where oldValue can be found.</param> 
        /// <param name="oldValue">The value to replace with newValue.</param> 
        /// <param name="newValue">The new value of the element at index.</param> 
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (newValue.GetType() != typeof(ReferenceLine))
            {
                throw new ArgumentException("newValue must be of type ReferenceLine.", "newValue");
            }
        }

        /// <summary>
        /// Performs additional custom processes when validating a value.
        /// </summary>
        /// <param name="value">The object to validate.</param> 
        protected override void OnValidate(object value)
        {
            // CollectionBase calls this before every add, insert, remove and set, so the
            // exact-type rule holds for all of them. A null value fails here with
            // NullReferenceException.
            if (value.GetType() != typeof(ReferenceLine))
            {
                throw new ArgumentException("value must be of type ReferenceLine.", "value");
            }
        }

        /// <summary>
        /// Performs additional processes after clearing the elements from the collection.
        /// </summary>
        protected override void OnClearComplete()
        {
            // Clear reports one Reset with no item rather than one deletion per line, so listeners
            // rebuild from scratch.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, null));
            base.OnClearComplete();
        }

        /// <summary>
        /// Performs additional processes after inserting an element into the collection.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected override void OnInsertComplete(int index, object value)
        {
            // Raised after the item is stored, so listeners already find it in the list.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, value));
            base.OnInsertComplete(index, value);
        }

        /// <summary>
        /// Performs additional processes after removing the element from the collection.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        protected override void OnRemoveComplete(int index, object value)
        {
            // Raised after the removal, with the removed line as the payload.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, value));
            base.OnRemoveComplete(index, value);
        }


        #region Event Handlers
        /// <summary>
        /// Raises the ListChanged event if any handlers have been registered.
        /// </summary>
        /// <param name="ev">Event Arguments</param>
        private void OnListChanged(ListChangedEventArgs ev)
        {
            // Handler exceptions are swallowed. CollectionBase undoes an insert or remove when its
            // Complete callback throws, so a failing listener would otherwise roll the change
            // back. Handlers after the one that throws are not called.
            if (_onListChanged != null)
            {
                try
                {
                    _onListChanged(this, ev);
                }
                catch (Exception)
                {
                    // do nothing!    We don't care about errors caused by
                    // exceptions in the event handlers themselves!
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Order is ignored: equal when counts match and every line here is found in the other by
        /// Equals. With duplicates the test is one-way: [A, A] equals [A, B], yet [A, B] does not
        /// equal [A, A].
        /// </summary>
        public override bool Equals(object obj)
        {
            ReferenceLineCollection referenceLineCollection = obj as ReferenceLineCollection;

            if ((referenceLineCollection == null) || (List.Count != referenceLineCollection.List.Count))
            {
                return false;
            }

            bool retVal = true;

            // Determines if all of the reference lines in this list were also in the other.
            foreach (ReferenceLine referenceLine in List)
            {
                if (!(referenceLineCollection.List.Contains (referenceLine)))
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        } 

        public override int GetHashCode()
        {
            return base.GetHashCode();
        } 
    }
}
