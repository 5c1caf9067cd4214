// Stand-in for the Godot 3 engine's C# API: Godot.Collections.Array and Dictionary, plain and typed.
// A typed dictionary built from a plain one converts its values (float to int or to an enum).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Godot.Collections
{
    /// <summary>What JSON.Print reads from either kind of dictionary.</summary>
    internal interface IPairs
    {
        IEnumerable<KeyValuePair<object, object>> Pairs();
    }

    public class Array : IEnumerable<object>
    {
        private readonly List<object> items;

        public Array()
        {
            items = new List<object>();
        }

        public Array(params object[] array)
        {
            items = new List<object>(array);
        }

        public Array(IEnumerable<object> collection)
        {
            items = new List<object>(collection);
        }

        public int Count => items.Count;

        public object this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(object item) => items.Add(item);
        public bool Contains(object item) => items.Contains(item);
        public object[] ToArray() => items.ToArray();
        public IEnumerator<object> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Array<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        public Array()
        {
            items = new List<T>();
        }

        public Array(IEnumerable<T> collection)
        {
            items = new List<T>(collection);
        }

        public int Count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(T item) => items.Add(item);
        public bool Contains(T item) => items.Contains(item);
        public void Clear() => items.Clear();
        /// <summary>
        /// The deep argument is ignored and the copy is always shallow, so nested arrays or
        /// dictionaries stay shared; Godot's Duplicate(true) copies them too.
        /// </summary>
        public Array<T> Duplicate(bool deep = false) => new Array<T>(items);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Dictionary : IEnumerable<KeyValuePair<object, object>>, IPairs
    {
        private readonly OrderedDictionary<object, object> items = new OrderedDictionary<object, object>();

        public int Count => items.Count;

        public object this[object key]
        {
            get => items[key];
            set => items[key] = value;
        }

        public void Add(object key, object value) => items.Add(key, value);
        public bool ContainsKey(object key) => items.ContainsKey(key);
        public IEnumerable<KeyValuePair<object, object>> Pairs() => items;
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Dictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, IPairs
    {
        private readonly OrderedDictionary<TKey, TValue> items = new OrderedDictionary<TKey, TValue>();

        public Dictionary()
        {
        }

        public Dictionary(Dictionary dictionary)
        {
            // Entries are copied and converted into a new dictionary here, so later changes to
            // either one don't reach the other; Godot 3's constructor wraps the same underlying
            // dictionary instead.
            foreach (var kv in dictionary)
                items.Add((TKey)Object.Convert(kv.Key, typeof(TKey)), (TValue)Object.Convert(kv.Value, typeof(TValue)));
        }

        public int Count => items.Count;

        public TValue this[TKey key]
        {
            get => items[key];
            set => items[key] = value;
        }

        public void Add(TKey key, TValue value) => items.Add(key, value);
        public bool ContainsKey(TKey key) => items.ContainsKey(key);
        public void Clear() => items.Clear();
        public IEnumerable<KeyValuePair<object, object>> Pairs() => items.Select(kv => new KeyValuePair<object, object>(kv.Key, kv.Value));
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
