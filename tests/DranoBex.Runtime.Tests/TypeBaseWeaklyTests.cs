/*
 * Tests the weakly base types. A WeaklyMonoBase walks its weakly children and siblings with ++ and
 * --, and toggles active state and hierarchy hiding with ! and ~. It compares with transforms,
 * objects, names, ids, positions, rotations and components, edits arrays with + and -, and
 * converts by cast. WeaklyObject equality and its bool conversion are covered too.
 */
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TbWeak : WeaklyMonoBase
    {
        public int started;
        protected override void Start() => started++;
    }
    public class TbHistory : WeaklyHistoryMonoBase { }
    public class TbWo : WeaklyObject
    {
        public int key;
        public override bool Equals(object obj) => obj is TbWo other && other.key == key;
        public override int GetHashCode() => key;
    }

    public class TypeBaseWeaklyTests
    {
        [Fact]
        public void ChildrenAndSiblingStepsWalkTheWeaklyChildrenWithoutTogglingThem()
        {
            EngineHost.Boot();
            var root = new GameObject("Root").AddComponent<TbWeak>();
            // Child parents a new GameObject under root. B receives no weakly component.
            GameObject Child(string name) { var g = new GameObject(name); g.transform.SetParent(root.transform); return g; }
            var a = Child("A").AddComponent<TbWeak>();
            var b = Child("B");
            var c = Child("C").AddComponent<TbWeak>();
            var d = Child("D").AddComponent<TbHistory>();

            // ToList yields only the children carrying a WeaklyMonoBase, in order, and leaves
            // every child active.
            Assert.Equal(new WeaklyMonoBase[] { a, c, d }, root.ToList());
            Assert.All(new[] { a.gameObject, b, c.gameObject, d.gameObject }, g => Assert.True(g.activeSelf));
            EngineHost.Frame();
            // The overridden Start runs once, on the next frame.
            Assert.Equal(1, a.started);

            WeaklyMonoBase step = a;
            // ++ moves to the next weakly sibling, skipping B, and stepping past the last gives
            // null.
            step++;
            Assert.Same(c, step);
            step++;
            Assert.Same(d, step);
            step++;
            Assert.Null(step);
            step = d;
            step--;
            Assert.Same(c, step);
            step--;
            Assert.Null(step);

            // ! flips activeSelf and returns the same object; a second ! restores it.
            Assert.Same(a, !a);
            Assert.False(a.gameObject.activeSelf);
            _ = !a;
            Assert.True(a.gameObject.activeSelf);
            a.gameObject.hideFlags = HideFlags.HideInInspector;
            // ~ toggles HideInHierarchy while keeping the other flags.
            Assert.Same(a, ~a);
            Assert.Equal(HideFlags.HideInInspector | HideFlags.HideInHierarchy, a.gameObject.hideFlags);
            _ = ~a;
            Assert.Equal(HideFlags.HideInInspector, a.gameObject.hideFlags);
        }

        [Fact]
        public void OperatorsCompareWithOtherTypesAndEditSequences()
        {
            EngineHost.Boot();
            var a = new GameObject("A").AddComponent<TbWeak>();
            var b = new GameObject("B").AddComponent<TbWeak>();
            a.transform.position = new Vector3(1, 2, 3);

            // Each comparison matches one property of a: transform, GameObject, name, instance id,
            // position and rotation.
            Assert.True(a == a.transform && a.transform == a && b.transform != a && a != b.transform);
            Assert.True(a == a.gameObject && b.gameObject != a);
            Assert.True(a == "A" && a != "B");
            Assert.True(a == a.GetInstanceID() && a != b.GetInstanceID());
            Assert.True(a == new Vector3(1, 2, 3) && a != Vector3.zero);
            Assert.True(a == Quaternion.identity);
            var box = b.gameObject.AddComponent<BoxCollider>();
            // Comparing with a component holds only once a's GameObject has a component of the
            // same type, here BoxCollider.
            Assert.False(a == (Component)box);
            a.gameObject.AddComponent<BoxCollider>();
            Assert.True(a == (Component)box);
            Assert.False(a == (WeaklyMonoBase)null);
            Assert.True((WeaklyMonoBase)null == (WeaklyMonoBase)null);

            var names = new[] { "X", "A", "A" };
            // A string array equals a when it contains a's name. Minus removes every match, and
            // plus appends b's name.
            Assert.True(names == a);
            Assert.True(names != b);
            Assert.False(names == (WeaklyMonoBase)null);
            Assert.Equal(new[] { "X" }, names - a);
            Assert.Equal(new[] { "X", "A", "A", "B" }, names + b);
            // Arrays of transforms, GameObjects and WeaklyMonoBase grow or shrink by a itself or
            // its matching part, and an int array gains its instance id.
            var transforms = new[] { b.transform } + a;
            Assert.Equal(new[] { b.transform, a.transform }, transforms);
            Assert.Equal(new[] { b.transform }, transforms - a);
            Assert.Equal(new[] { b.gameObject }, new[] { a.gameObject, b.gameObject } - a);
            Assert.Equal(new[] { 7, a.GetInstanceID() }, new[] { 7 } + a);
            Assert.Equal(new WeaklyMonoBase[] { b }, new WeaklyMonoBase[] { a, b, a } - a);

            // Casts extract the name, id, position, GameObject and Transform.
            Assert.Equal("A", (string)a);
            Assert.Equal(a.GetInstanceID(), (int)a);
            Assert.Equal(new Vector3(1, 2, 3), (Vector3)a);
            Assert.Same(a.gameObject, (GameObject)a);
            Assert.Same(a.transform, (Transform)a);
        }

        [Fact]
        public void WeaklyObjectComparesThroughEqualsAndConvertsToBool()
        {
            var a = new TbWo { key = 1 };
            var same = new TbWo { key = 1 };
            var other = new TbWo { key = 2 };
            TbWo none = null;
            // == goes through Equals on key. A null on one side gives false, and two nulls give
            // true.
            Assert.True(a == same);
            Assert.True(a != other);
            Assert.False(a == none);
            Assert.False(none == a);
            Assert.True(none == null);
            // In a condition, a non-null object is true and null is false.
            Assert.True(a ? true : false);
            Assert.False(none ? true : false);
        }
    }
}
