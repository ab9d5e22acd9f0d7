using System.Collections.Generic;
namespace BaseDataStructure
{
    /// <summary>
    /// Sorted set of entries, with a dictionary from each value to its entry so a value can be
    /// found, re-ranked or removed without scanning the set.
    /// </summary>
    public class IndexerMap<TValue, TSortObject> : SortedSet<IndexerMap<TValue, TSortObject>.Entry>
    {
        public IndexerMap() : base(new BlahComparer())
        {
        }

        private Dictionary<TValue, Entry> map = new Dictionary<TValue, Entry>();

        /// <summary>
        /// The old entry is removed before the new one is added because its position in the set
        /// depends on its sort key, so each value has at most one entry.
        /// </summary>
        public void addOrUpdate(TValue v , TSortObject a)
        {
            if (map.ContainsKey(v))
            {
                this.Remove(map[v]);
            }
            var e = new Entry() { v = v, index = a };
            this.Add(e);
            map[v] = e;
        }
        public void remove(TValue v)
        {
            if (map.ContainsKey(v))
            {
                this.Remove(map[v]);
                map.Remove(v);
            }
        }
        /// <summary>
        /// Removes by the entry itself, from both the set and the dictionary.
        /// </summary>
        public void remove0(Entry v)
        {
            this.Remove(v);
            map.Remove(v.v);
        }
        public bool TryGet(TValue v, out Entry res)
        {
            if (map.ContainsKey(v))
            {
                res = map[v];
                return true;
            }
            res = null;
            return false;
        }

        public class Entry
        {
            public TValue v;
            public TSortObject index;
        }

        /// <summary>
        /// Orders by sort key, then by value, so different values with equal sort keys stay as
        /// separate entries.
        /// </summary>
        public class BlahComparer : Comparer<Entry>
        {
            public override int Compare(Entry x, Entry y)
            {
                var c = Comparer<TSortObject>.Default;
                var res = c.Compare(x.index, y.index);
                if (res != 0)
                {
                    return res;
                }
                var c2 = Comparer<TValue>.Default;
                return c2.Compare(x.v, y.v);
            }
        }
    }
}
