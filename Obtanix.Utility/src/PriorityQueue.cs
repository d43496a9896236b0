/*
 * Keeps a sorted dictionary from priority to a linked list, so the lowest key's list is the front
 * and each list holds its items in arrival order. Enqueue appends to the list for its priority.
 * Dequeue and Remove drop a list as soon as it empties, and Count is kept by hand alongside.
 * Enumeration walks the keys in ascending order and then each list, which is the same order
 * repeated Dequeue calls would return.
 */
using System.Collections;
using System.Collections.Generic;

namespace Obtanix.Utility
{
    /// <summary>
    /// A queue ordered by priority: the item with the lowest priority value is dequeued first;
    /// items of equal priority leave in the order they came.
    /// </summary>
    public class PriorityQueue<T> : IEnumerable<T>
    {
        /// <summary>
        /// An empty list never stays in the dictionary, so the first key always has at least one
        /// item; FirstList, Dequeue and Peek rely on this.
        /// </summary>
        private readonly SortedDictionary<long, LinkedList<T>> _items = new SortedDictionary<long, LinkedList<T>>();

        public int Count { get; private set; }

        public void Enqueue(T item, long priority)
        {
            if (!_items.TryGetValue(priority, out var list))
            {
                list = new LinkedList<T>();
                _items.Add(priority, list);
            }
            list.AddLast(item);
            Count++;
        }

        /// <exception cref="System.InvalidOperationException">The queue is empty.</exception>
        public T Dequeue()
        {
            // FirstList throws InvalidOperationException on an empty queue, so Dequeue and Peek
            // fail the same way.
            var first = FirstList();
            T item = first.Value.First.Value;
            first.Value.RemoveFirst();
            if (first.Value.Count == 0)
                _items.Remove(first.Key);
            Count--;
            return item;
        }

        public T Peek()
        {
            return FirstList().Value.First.Value;
        }

        /// <summary>Removes the first occurrence of the item; false when it is not queued.</summary>
        public bool Remove(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (var pair in _items)
            {
                for (var node = pair.Value.First; node != null; node = node.Next)
                {
                    if (comparer.Equals(node.Value, item))
                    {
                        // The method returns right after removing, so the foreach never continues
                        // over the dictionary it has just changed.
                        pair.Value.Remove(node);
                        if (pair.Value.Count == 0)
                            _items.Remove(pair.Key);
                        Count--;
                        return true;
                    }
                }
            }
            return false;
        }

        public void Clear()
        {
            _items.Clear();
            Count = 0;
        }

        private KeyValuePair<long, LinkedList<T>> FirstList()
        {
            // SortedDictionary enumerates keys in ascending order, so the first pair is the lowest
            // priority; with keys 5 and -2, the list for -2 comes first.
            foreach (var pair in _items)
                return pair;
            throw new System.InvalidOperationException("The queue is empty.");
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var pair in _items)
                foreach (var item in pair.Value)
                    yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
