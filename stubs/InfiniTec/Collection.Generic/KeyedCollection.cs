// Replacement for the InfiniTec library: InfiniTec.Collection.Generic.KeyedCollection, a list
// whose items are also found by a key taken from each item.
using System;
using System.Collections;
using System.Collections.Generic;

namespace InfiniTec.Collection.Generic
{
    public class KeyedCollection<TKey, TItem> : IList<TItem>, IReadOnlyList<TItem>
    {
        private readonly Func<TItem, TKey> _KeySelector;
        private readonly List<TItem> _Items = new List<TItem>();
        private readonly Dictionary<TKey, TItem> _ItemsByKey;

        public KeyedCollection(Func<TItem, TKey> keySelector) : this(keySelector, null, null) { }

        public KeyedCollection(Func<TItem, TKey> keySelector, IEnumerable<TItem> items) : this(keySelector, null, items) { }

        public KeyedCollection(Func<TItem, TKey> keySelector, IEqualityComparer<TKey> comparer) : this(keySelector, comparer, null) { }

        public KeyedCollection(Func<TItem, TKey> keySelector, IEqualityComparer<TKey> comparer, IEnumerable<TItem> items)
        {
            _KeySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
            _ItemsByKey = new Dictionary<TKey, TItem>(comparer ?? EqualityComparer<TKey>.Default);
            if (items != null) AddRange(items);
        }

        public int Count => _Items.Count;

        public bool IsReadOnly => false;

        public TItem this[int index]
        {
            get => _Items[index];
            set
            {
                var key = _KeySelector(value);
                if (_ItemsByKey.TryGetValue(key, out var existing) && !Equals(_KeySelector(_Items[index]), key))
                    throw new ArgumentException("An item with the same key has already been added.", nameof(value));
                _ItemsByKey.Remove(_KeySelector(_Items[index]));
                _ItemsByKey[key] = value;
                _Items[index] = value;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key.
        /// </summary>
        public TItem this[TKey key] => _ItemsByKey[key];

        /// <summary>
        /// Throws ArgumentException when an item with the same key is present.
        /// </summary>
        public void Add(TItem item)
        {
            _ItemsByKey.Add(_KeySelector(item), item);
            _Items.Add(item);
        }

        public void AddRange(IEnumerable<TItem> items)
        {
            foreach (var item in items) Add(item);
        }

        /// <summary>
        /// Replaces the item with the same key in its place, or adds the item at the end.
        /// </summary>
        public void AddOrReplace(TItem item)
        {
            var key = _KeySelector(item);
            if (_ItemsByKey.TryGetValue(key, out var existing))
                this[_Items.IndexOf(existing)] = item;
            else
                Add(item);
        }

        public void Insert(int index, TItem item)
        {
            _ItemsByKey.Add(_KeySelector(item), item);
            _Items.Insert(index, item);
        }

        public bool Contains(TKey key) => _ItemsByKey.ContainsKey(key);

        public bool Contains(TItem item) => _Items.Contains(item);

        public bool TryGetItem(TKey key, out TItem item) => _ItemsByKey.TryGetValue(key, out item);

        public int IndexOf(TItem item) => _Items.IndexOf(item);

        public bool Remove(TKey key) => _ItemsByKey.TryGetValue(key, out var item) && Remove(item);

        public bool Remove(TItem item)
        {
            if (!_Items.Remove(item)) return false;
            _ItemsByKey.Remove(_KeySelector(item));
            return true;
        }

        public void RemoveAt(int index) => Remove(_Items[index]);

        public void Clear()
        {
            _Items.Clear();
            _ItemsByKey.Clear();
        }

        public void CopyTo(TItem[] array, int arrayIndex) => _Items.CopyTo(array, arrayIndex);

        public IEnumerator<TItem> GetEnumerator() => _Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
