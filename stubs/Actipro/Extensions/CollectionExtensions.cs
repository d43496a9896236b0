// Stand-in for ActiproSoftware.Windows.Extensions (not served): the AddRange extension 009's
// DataGridViewModel calls on an ObservableCollection.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, in order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
