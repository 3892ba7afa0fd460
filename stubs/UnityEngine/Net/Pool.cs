// Stand-in for the Unity engine (no Unity here): UnityEngine.Pool.ObjectPool — a stack of released items reused by Get.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public partial class ObjectPool<T> where T : class
    {
        /// <summary>
        /// Get pops released items from a stack before it calls createFunc. A release when maxSize
        /// items are already stored goes to actionOnDestroy and lowers CountAll instead.
        /// </summary>
        readonly Stack<T> free;
        readonly Func<T> create;
        readonly Action<T> onGet, onRelease, onDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;

        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => free.Count;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0) throw new ArgumentException("Max size must be greater than 0", nameof(maxSize));
            create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            onGet = actionOnGet; onRelease = actionOnRelease; onDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck; this.maxSize = maxSize;
            free = new Stack<T>(defaultCapacity);
        }

        // The item counts as active before actionOnGet runs.
        public T Get()
        {
            T item;
            if (free.Count == 0) { item = create(); CountAll++; }
            else item = free.Pop();
            onGet?.Invoke(item);
            return item;
        }

        public void Release(T element)
        {
            if (collectionCheck && free.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            onRelease?.Invoke(element);
            if (free.Count < maxSize) free.Push(element);
            else { CountAll--; onDestroy?.Invoke(element); }
        }
    }
}
