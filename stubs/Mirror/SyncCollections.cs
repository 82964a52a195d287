// Stand-in for Mirror (networking library): SyncList, SyncIDictionary/SyncDictionary, SyncSet/SyncHashSet —
// real collections that raise their Callback with the Operation on every change (host mode: server and the
// local client see the same collection).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// Unlike Mirror's, this stub's SyncObject has no serialization or dirty tracking, so changes
    /// are never sent to clients and only reach the local Callback.
    /// </summary>
    public abstract class SyncObject { }

    public class SyncList<T> : SyncObject, IList<T>, IReadOnlyList<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }

        /// <summary>op, index, old item, new item.</summary>
        public Action<Operation, int, T, T> Callback;

        readonly List<T> objects;
        readonly IEqualityComparer<T> comparer;

        public SyncList() : this(EqualityComparer<T>.Default) { }
        public SyncList(IEqualityComparer<T> comparer) { this.comparer = comparer ?? EqualityComparer<T>.Default; objects = new List<T>(); }

        public int Count { get { return objects.Count; } }
        public bool IsReadOnly { get { return false; } }

        void Changed(Operation op, int index, T oldItem, T newItem) { Callback?.Invoke(op, index, oldItem, newItem); }

        public void Add(T item)
        {
            objects.Add(item);
            Changed(Operation.OP_ADD, objects.Count - 1, default, item);
        }

        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, 0, default, default);
        }

        public bool Contains(T item) { return IndexOf(item) >= 0; }
        public void CopyTo(T[] array, int index) { objects.CopyTo(array, index); }

        public int IndexOf(T item)
        {
            for (int i = 0; i < objects.Count; ++i)
                if (comparer.Equals(item, objects[i])) return i;
            return -1;
        }

        public List<T> FindAll(Predicate<T> match) { return objects.FindAll(match); }

        public void Insert(int index, T item)
        {
            objects.Insert(index, item);
            Changed(Operation.OP_INSERT, index, default, item);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T oldItem = objects[index];
            objects.RemoveAt(index);
            Changed(Operation.OP_REMOVEAT, index, oldItem, default);
        }

        public T this[int i]
        {
            get { return objects[i]; }
            set
            {
                if (comparer.Equals(objects[i], value)) return;
                T oldItem = objects[i];
                objects[i] = value;
                Changed(Operation.OP_SET, i, oldItem, value);
            }
        }

        public List<T>.Enumerator GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return objects.GetEnumerator(); }
    }

    public class SyncIDictionary<TKey, TValue> : SyncObject, IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }

        /// <summary>op, key, item (the new value; the removed value for OP_REMOVE).</summary>
        public Action<Operation, TKey, TValue> Callback;

        protected readonly IDictionary<TKey, TValue> objects;

        public SyncIDictionary(IDictionary<TKey, TValue> objects) { this.objects = objects; }

        public int Count { get { return objects.Count; } }
        public bool IsReadOnly { get { return false; } }
        public ICollection<TKey> Keys { get { return objects.Keys; } }
        public ICollection<TValue> Values { get { return objects.Values; } }
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys { get { return objects.Keys; } }
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values { get { return objects.Values; } }

        void Changed(Operation op, TKey key, TValue item) { Callback?.Invoke(op, key, item); }

        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, default, default);
        }

        public bool ContainsKey(TKey key) { return objects.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return objects.TryGetValue(key, out value); }

        public bool Remove(TKey key)
        {
            if (!objects.TryGetValue(key, out TValue item) || !objects.Remove(key)) return false;
            Changed(Operation.OP_REMOVE, key, item);
            return true;
        }

        public TValue this[TKey i]
        {
            get { return objects[i]; }
            set
            {
                if (ContainsKey(i))
                {
                    objects[i] = value;
                    Changed(Operation.OP_SET, i, value);
                }
                else
                {
                    objects[i] = value;
                    Changed(Operation.OP_ADD, i, value);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            objects.Add(key, value);
            Changed(Operation.OP_ADD, key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return TryGetValue(item.Key, out TValue val) && EqualityComparer<TValue>.Default.Equals(val, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { objects.CopyTo(array, arrayIndex); }

        public bool Remove(KeyValuePair<TKey, TValue> item) { return Contains(item) && Remove(item.Key); }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return objects.GetEnumerator(); }
    }

    public class SyncDictionary<TKey, TValue> : SyncIDictionary<TKey, TValue>
    {
        public SyncDictionary() : base(new Dictionary<TKey, TValue>()) { }

        public new Dictionary<TKey, TValue>.ValueCollection Values { get { return ((Dictionary<TKey, TValue>)objects).Values; } }
        public new Dictionary<TKey, TValue>.KeyCollection Keys { get { return ((Dictionary<TKey, TValue>)objects).Keys; } }
        public new Dictionary<TKey, TValue>.Enumerator GetEnumerator() { return ((Dictionary<TKey, TValue>)objects).GetEnumerator(); }
    }

    public class SyncSet<T> : SyncObject, ISet<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE }

        /// <summary>op, item.</summary>
        public Action<Operation, T> Callback;

        protected readonly ISet<T> objects;

        public SyncSet(ISet<T> objects) { this.objects = objects; }

        public int Count { get { return objects.Count; } }
        public bool IsReadOnly { get { return false; } }

        void Changed(Operation op, T item) { Callback?.Invoke(op, item); }

        public bool Add(T item)
        {
            if (!objects.Add(item)) return false;
            Changed(Operation.OP_ADD, item);
            return true;
        }

        void ICollection<T>.Add(T item) { Add(item); }

        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, default);
        }

        public bool Contains(T item) { return objects.Contains(item); }
        public void CopyTo(T[] array, int index) { objects.CopyTo(array, index); }

        public bool Remove(T item)
        {
            if (!objects.Remove(item)) return false;
            Changed(Operation.OP_REMOVE, item);
            return true;
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            if (other == this) { Clear(); return; }
            foreach (T element in other) Remove(element);
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            var keep = new HashSet<T>(other);
            foreach (T element in new List<T>(objects)) if (!keep.Contains(element)) Remove(element);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            foreach (T element in new HashSet<T>(other)) if (!Remove(element)) Add(element);
        }

        public void UnionWith(IEnumerable<T> other)
        {
            if (other == this) return;
            foreach (T element in other) Add(element);
        }

        public bool IsProperSubsetOf(IEnumerable<T> other) { return objects.IsProperSubsetOf(other); }
        public bool IsProperSupersetOf(IEnumerable<T> other) { return objects.IsProperSupersetOf(other); }
        public bool IsSubsetOf(IEnumerable<T> other) { return objects.IsSubsetOf(other); }
        public bool IsSupersetOf(IEnumerable<T> other) { return objects.IsSupersetOf(other); }
        public bool Overlaps(IEnumerable<T> other) { return objects.Overlaps(other); }
        public bool SetEquals(IEnumerable<T> other) { return objects.SetEquals(other); }

        public IEnumerator<T> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return objects.GetEnumerator(); }
    }

    public class SyncHashSet<T> : SyncSet<T>
    {
        public SyncHashSet() : this(EqualityComparer<T>.Default) { }
        public SyncHashSet(IEqualityComparer<T> comparer) : base(new HashSet<T>(comparer ?? EqualityComparer<T>.Default)) { }
    }
}
