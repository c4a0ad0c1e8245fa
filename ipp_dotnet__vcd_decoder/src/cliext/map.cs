using cliext.impl;
using ipp_dotnet__vcd_decoder;
using Microsoft.VisualC.StlClr;
using System.Collections;
using System.Collections.Generic;

namespace cliext
{
    internal class MapNode { }

    internal sealed class MapNode<TKey, TValue> : MapNode
    {
        internal TKey _Mykey;
        internal TValue _Myval;
    }

    /// <summary>
    /// Points at a node of a map; the map's head node stands for end().
    /// </summary>
    internal struct MapIterator
    {
        internal MapNode _Mynode;

        public bool equal_to(ref MapIterator _Right)
        {
            return _Mynode == _Right._Mynode;
        }
    }

    /// <summary>
    /// A unique map whose nodes are kept in the order of its key predicate. As in an STL/CLR map,
    /// reading a missing key through the indexer inserts it with a default value.
    /// </summary>
    internal class map<TKey, TValue> : IDictionary<TKey, TValue>
    {
        internal readonly MapNode _Myhead = new MapNode();
        private readonly List<MapNode<TKey, TValue>> _Mynodes = new List<MapNode<TKey, TValue>>();
        private readonly BinaryDelegate<TKey, TKey, bool> _Mycomp;

        internal map(BinaryDelegate<TKey, TKey, bool> _Pred)
        {
            _Mycomp = _Pred;
        }

        /// <summary>
        /// The index of the first node whose key is not less than key.
        /// </summary>
        private int lower_bound(TKey key)
        {
            int low = 0, high = _Mynodes.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (_Mycomp(_Mynodes[middle]._Mykey, key))
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }

        /// <summary>
        /// The node that holds key; when there is none, null, or a new node in its place if insert.
        /// </summary>
        private MapNode<TKey, TValue> node(TKey key, bool insert = false)
        {
            int index = lower_bound(key);
            if (index < _Mynodes.Count && !_Mycomp(key, _Mynodes[index]._Mykey))
                return _Mynodes[index];
            if (!insert)
                return null;
            var added = new MapNode<TKey, TValue> { _Mykey = key };
            _Mynodes.Insert(index, added);
            return added;
        }

        public MapIterator find(TKey key)
        {
            return new MapIterator { _Mynode = node(key) ?? _Myhead };
        }

        public TValue this[TKey key]
        {
            get => node(key, true)._Myval;
            set => node(key, true)._Myval = value;
        }

        public ICollection<TKey> Keys => _Mynodes.ConvertAll(n => n._Mykey);
        public ICollection<TValue> Values => _Mynodes.ConvertAll(n => n._Myval);
        public int Count => _Mynodes.Count;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            if (node(key) != null)
                throw new System.ArgumentException("An element with the same key already exists.");
            this[key] = value;
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public void Clear() => _Mynodes.Clear();
        public bool ContainsKey(TKey key) => node(key) != null;

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            MapNode<TKey, TValue> found = node(item.Key);
            return found != null && EqualityComparer<TValue>.Default.Equals(found._Myval, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> pair in this)
                array[arrayIndex++] = pair;
        }

        public bool Remove(TKey key)
        {
            return _Mynodes.Remove(node(key));
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            MapNode<TKey, TValue> found = node(key);
            value = found == null ? default(TValue) : found._Myval;
            return found != null;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (MapNode<TKey, TValue> each in _Mynodes.ToArray())
                yield return new KeyValuePair<TKey, TValue>(each._Mykey, each._Myval);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The decoder's objects by id, in the order of TreeMapTraits.
    /// </summary>
    internal class ObjectMap : map<uint, VCDObject>
    {
        public ObjectMap() : base(new TreeMapTraits().key_comp()) { }
    }

    /// <summary>
    /// The decoder's counters by id, in ascending order.
    /// </summary>
    internal class CounterMap : map<byte, VCDCounter>
    {
        public CounterMap() : base(Module1.IsLessByte) { }
    }
}
