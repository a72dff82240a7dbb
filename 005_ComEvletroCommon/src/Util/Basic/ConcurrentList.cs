/*
 * Wraps a List<T> behind one lock, so each IList<T> member runs alone against the others; index
 * errors and equality behave as in List<T>. Only single calls are atomic: Contains followed by
 * Add, or Count followed by the indexer, takes the lock twice, and another thread may change the
 * list in between.
 */
using System.Collections;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Basic
{
    /// <summary>
    /// A list that may be changed from several threads. Enumeration runs over a copy, so the list
    /// may change while it is enumerated.
    /// </summary>
    public class ConcurrentList<T> : IList<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly object _lock = new object();

        public T this[int index]
        {
            get { lock (_lock) { return _items[index]; } }
            set { lock (_lock) { _items[index] = value; } }
        }

        public int Count
        {
            get { lock (_lock) { return _items.Count; } }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            lock (_lock) { _items.Add(item); }
        }

        public void Clear()
        {
            lock (_lock) { _items.Clear(); }
        }

        public bool Contains(T item)
        {
            lock (_lock) { return _items.Contains(item); }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_lock) { _items.CopyTo(array, arrayIndex); }
        }

        public int IndexOf(T item)
        {
            lock (_lock) { return _items.IndexOf(item); }
        }

        public void Insert(int index, T item)
        {
            lock (_lock) { _items.Insert(index, item); }
        }

        public bool Remove(T item)
        {
            lock (_lock) { return _items.Remove(item); }
        }

        public void RemoveAt(int index)
        {
            lock (_lock) { _items.RemoveAt(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> copy;
            // Enumeration walks a copy taken under the lock, so later changes neither show up in
            // the loop nor break it; each enumeration copies every item.
            lock (_lock) { copy = new List<T>(_items); }
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
