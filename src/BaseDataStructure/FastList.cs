/*
 * Keeps items in insertion order while allowing lookup and removal by key without a list search. A
 * Dictionary maps each key to a DData wrapper, and each wrapper holds its own LinkedList node, so
 * remove can unlink that node directly. Add and remove change both structures together, so Count
 * reads the dictionary and enumeration walks the linked list from first to last.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BaseDataStructure
{
    class FastList<Tkey, T> : IEnumerable<T>
    {
        LinkedList<DData> keys = new LinkedList<DData>();
        Dictionary<Tkey, DData> index = new Dictionary<Tkey, DData>();
        /// <summary>
        /// Wrapper shared by both structures; ln points back to the wrapper's own list node so it
        /// can be unlinked without walking the list.
        /// </summary>
        public class DData
        {
            public T data;
            public LinkedListNode<DData> ln;
        }

        public int Count()
        {
            return index.Count;
        }
        /// <summary>
        /// Returns the oldest remaining item without removing it. The list must not be empty,
        /// because with no items keys.First is null.
        /// </summary>
        public T Peek()
        {
            return keys.First.Value.data;
        }
        /// <summary>
        /// A missing key gives default(T), so for reference types a stored null and an absent key
        /// look the same.
        /// </summary>
        public T get(Tkey key)
        {
            DData d = null;
            index.TryGetValue(key, out d);
            return d == null ? default(T) : d.data;
        }
        /// <summary>
        /// An absent key is a no-op; otherwise the node is unlinked and the key dropped, keeping
        /// both structures the same size.
        /// </summary>
        public void remove(Tkey key)
        {
            DData d = null;
            index.TryGetValue(key, out d);
            if (d == null)
            {
                return;
            }
            keys.Remove(d.ln);
            index.Remove(key);
        }

        internal bool ContainsKey(Tkey id)
        {
            return index.ContainsKey(id);
        }

        /// <summary>
        /// The dictionary insert comes first, so a duplicate key throws before any node is appended
        /// and the two structures stay in step.
        /// </summary>
        internal void Add(Tkey key, T item)
        {
            DData d = new DData();
            d.data = item;
            index.Add(key, d);
            d.ln = keys.AddLast(d);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }
        public class Enumerator : IEnumerator<T>
        {
            public FastList<Tkey,T> _list;
            LinkedListNode<DData> cur;

            public Enumerator(FastList<Tkey, T> list)
            {
                _list = list;
                cur = null;
            }


            /// <summary>
            /// The first call starts at the head and later calls step to the next node, returning
            /// false once past the tail; Reset puts it back before the head.
            /// </summary>
            public bool MoveNext()
            {
                if (cur == null)
                {
                    cur = this._list.keys.First;
                }
                else
                {
                    cur = cur.Next;
                }
                return cur != null;
            }

            public void Reset()
            {
                cur = null;
            }

            #region IDisposable Support
            private bool disposedValue = false;

            public void Dispose()
            {
                cur = null;
                _list = null;
                GC.SuppressFinalize(this);
            }
            #endregion


            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }
            public T Current
            {
                get
                {
                    try
                    {

                        return cur.Value.data;
                    }
                    catch (IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }
    }
}
