/*
 * Keeps values ordered by a separate sort key that can be replaced for a value. The SortedSet
 * holds Entry objects ordered by sortKey, and the map finds a value's current Entry so it can be
 * taken out before a new one goes in.
 */
using System.Collections.Generic;
namespace BaseDataStructure
{
    public class IndexerMap<TValue, TSortObject> : SortedSet<IndexerMap<TValue, TSortObject>.Entry>
    {
        public IndexerMap() : base(new EntryComparer())
        {
        }

        private Dictionary<TValue, Entry> map = new Dictionary<TValue, Entry>();

        /// <summary>
        /// The old entry must be removed while it still carries its old sort key, because the set
        /// finds it by comparing keys; a fresh entry is then inserted and recorded.
        /// </summary>
        public void addOrUpdate(TValue value , TSortObject sortKey)
        {
            if (map.ContainsKey(value))
            {
                this.Remove(map[value]);
            }
            var e = new Entry() { value = value, sortKey = sortKey };
            this.Add(e);
            map[value] = e;
        }
        public void remove(TValue value)
        {
            if (map.ContainsKey(value))
            {
                this.Remove(map[value]);
                map.Remove(value);
            }
        }
        public void removeEntry(Entry entry)
        {
            this.Remove(entry);
            map.Remove(entry.value);
        }
        /// <summary>
        /// On a miss, res is null and false is returned.
        /// </summary>
        public bool TryGet(TValue value, out Entry res)
        {
            if (map.ContainsKey(value))
            {
                res = map[value];
                return true;
            }
            res = null;
            return false;
        }

        public class Entry
        {
            public TValue value;
            public TSortObject sortKey;
        }

        public class EntryComparer : Comparer<Entry>
        {
            public override int Compare(Entry x, Entry y)
            {
                var sortKeyComparer = Comparer<TSortObject>.Default;
                // Ties on sortKey fall back to comparing the values, so (a,5) and (b,5) both stay
                // in the set; this needs TValue to be comparable with Comparer default.
                var res = sortKeyComparer.Compare(x.sortKey, y.sortKey);
                if (res != 0)
                {
                    return res;
                }
                var valueComparer = Comparer<TValue>.Default;
                return valueComparer.Compare(x.value, y.value);
            }
        }
    }
}
