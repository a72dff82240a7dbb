/*
 * Keeps up to Capacity key/value pairs and drops the least recently used one when a Set goes past
 * that limit. A dictionary maps each key to its node in a linked list ordered from most to least
 * recently used. Set and TryGetValue both move the touched entry to the front, and Trim cuts
 * entries from the back. Every public member takes the same lock, so the dictionary and the list
 * change together. Example with capacity 2: Set A, Set B, TryGetValue A, then Set C evicts B.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Basic
{
    /// <summary>
    /// Thread-safe cache holding at most Capacity entries; when full, the least recently used
    /// entry goes first.
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Values are the nodes inside _usage, so an entry can be moved or removed without
        /// searching the list.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        // Most recently used first.
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage = new LinkedList<KeyValuePair<TKey, TValue>>();

        public int Capacity { get; private set; }

        public Cache(int capacity)
        {
            Capacity = capacity;
        }

        public void Set(TKey key, TValue value)
        {
            lock (_lock)
            {
                // An existing key loses its old node first, so the list holds exactly one node per
                // key.
                if (_entries.TryGetValue(key, out var node))
                {
                    _usage.Remove(node);
                }
                _entries[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                Trim();
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var node))
                {
                    _usage.Remove(node);
                    _usage.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }
                value = default(TValue);
                return false;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _entries.Clear();
                _usage.Clear();
            }
        }

        /// <summary>
        /// A smaller capacity drops the least recently used entries at once.
        /// </summary>
        public void Resize(int capacity)
        {
            lock (_lock)
            {
                Capacity = capacity;
                Trim();
            }
        }

        private void Trim()
        {
            // A Capacity of zero or below empties the cache, and the null check ends the loop once
            // the list is empty.
            while (_usage.Count > Capacity && _usage.Last != null)
            {
                _entries.Remove(_usage.Last.Value.Key);
                _usage.RemoveLast();
            }
        }
    }
}
