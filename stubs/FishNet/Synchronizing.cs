// Stand-in for FishNet's synchronized values (FishNet.Object.Synchronizing). [SyncVar] fields are plain fields here;
// the NetworkManager stand-in watches the spawned objects' [SyncVar(OnChange = ...)] fields each frame and calls
// the named method (prev, next, asServer) when a value changed. SyncVar<T>/SyncList<T> raise OnChange on each change.
using System;
using System.Collections;
using System.Collections.Generic;

namespace FishNet.Object.Synchronizing
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SyncVarAttribute : Attribute
    {
        /// <summary>Name of the method called with (prev, next, asServer) when the value changes.</summary>
        public string OnChange;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SyncObjectAttribute : Attribute { }

    public class SyncVar<T>
    {
        public delegate void OnChanged(T prev, T next, bool asServer);
        public event OnChanged OnChange;

        T value;

        public SyncVar() { }
        public SyncVar(T initialValue) { value = initialValue; }

        public T Value { get => value; set => SetValue(value, true); }

        public void SetValue(T next, bool asServer)
        {
            T prev = value;
            value = next;
            if (!EqualityComparer<T>.Default.Equals(prev, next)) OnChange?.Invoke(prev, next, asServer);
        }
    }

    public enum SyncListOperation : byte { Add, Insert, Set, RemoveAt, Clear, Complete }

    public class SyncList<T> : IEnumerable<T>
    {
        public delegate void SyncListChanged(SyncListOperation op, int index, T oldItem, T newItem, bool asServer);
        public event SyncListChanged OnChange;

        readonly List<T> items = new List<T>();

        public int Count => items.Count;
        public T this[int index] => items[index];

        public void Add(T item)
        {
            items.Add(item);
            OnChange?.Invoke(SyncListOperation.Add, items.Count - 1, default, item, true);
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0) return false;
            items.RemoveAt(index);
            OnChange?.Invoke(SyncListOperation.RemoveAt, index, item, default, true);
            return true;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
