// Stand-in for Il2CppInterop and the IL2CPP base library (Il2CppSystem): managed objects with a
// distinct pointer each, type handles and the array and list wrappers, as plain managed code.
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _lastPointer = 0x1000;

        /// <summary>
        /// Each object takes the next value of a shared counter, unlike Il2CppInterop, where
        /// Pointer is the address of the native object.
        /// </summary>
        public nint Pointer { get; } = (nint)Interlocked.Add(ref _lastPointer, 16);

        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        public Il2CppReferenceArray(T[] items) { _items = items; }
        public int Length => _items.Length;
        public T this[int i] => _items[i];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class Il2CppStructArray<T> where T : unmanaged
    {
        private Il2CppStructArray(T[] items) { Items = items; }
        public T[] Items { get; }
        public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
    }

    public class Il2CppStringArray
    {
        private readonly string[] _items;
        public Il2CppStringArray(string[] items) { _items = items; }
        public int Count => _items.Length;
        public string this[int i] => _items[i];
    }
}

namespace Il2CppSystem
{
    public class Type
    {
        public Type(System.Type managed) { Managed = managed; }
        public System.Type Managed { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new();
        public int Count => _items.Count;
        public T this[int i] => _items[i];
        public void Add(T item) => _items.Add(item);
        public void Insert(int index, T item) => _items.Insert(index, item);
        public bool Contains(T item) => _items.Contains(item);
    }
}
