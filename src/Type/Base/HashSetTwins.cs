/*
 * Keeps two hash sets, A and B, and moves items between them. The Move methods act only when the
 * item is in the source set, while MoveOrAdd adds to the target set either way.
 */
using System.Collections.Generic;

namespace DranoBex.Runtime.Type.Base
{
    public class HashSetTwins<T>
    {
        HashSet<T> SetA;
        HashSet<T> SetB;

        public IEnumerable<T> AValues => SetA;
        public IEnumerable<T> BValues => SetB;
        public int CountA => SetA.Count;
        public int CountB => SetB.Count;
        public int TotalCount => CountA + CountB;

        public HashSetTwins(int capacity = 42)
        {
            SetA = new HashSet<T>(capacity);
            SetB = new HashSet<T>(capacity);
        }
        /// <summary>
        /// Stores the given sets themselves, so later changes through either reference show up in
        /// both places.
        /// </summary>
        public HashSetTwins(HashSet<T> setA, HashSet<T> setB)
        {
            SetA = setA;
            SetB = setB;
        }

        public void MoveToB(T obj) { if (SetA.Remove(obj)) SetB.Add(obj); }
        public void MoveToA(T obj) { if (SetB.Remove(obj)) SetA.Add(obj); }
        public void MoveOrAddToB(T obj) { SetA.Remove(obj); SetB.Add(obj); }
        public void MoveOrAddToA(T obj) { SetB.Remove(obj); SetA.Add(obj); }
        /// <summary>
        /// AddToA and AddToB don't check the other set, so an item can sit in both, and TotalCount
        /// then counts it twice.
        /// </summary>
        public bool AddToA(T obj) => SetA.Add(obj);
        public bool AddToB(T obj) => SetB.Add(obj);
        public bool RemoveFormA(T obj) => SetA.Remove(obj);
        public bool RemoveFormB(T obj) => SetB.Remove(obj);

    }
}
