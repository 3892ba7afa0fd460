/*
 * Checks MacroPool against a two-level prefab in three forms. A UnionSet subclass hands out copies
 * and takes them back by the root object or by a component inside a copy. An ordered pool lets its
 * setting number the active objects, and a simple pool runs get and release callbacks under a size
 * cap. Objects are made in EngineHost.Boot, and destruction is checked only after
 * EngineHost.Frame, because it takes effect at a frame. Warnings and errors are read back with
 * TestLog.Capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// UnionSet is configured through its prefab and parent fields, and this subclass only sets
    /// them. Init is then called separately and throws ArgumentNullException when prefab is null.
    /// </summary>
    public class PoolUnionSet : MacroPool.UnionSet
    {
        public PoolUnionSet(GameObject prefab, Transform parent) { this.prefab = prefab; this.parent = parent; }
    }

    public class MacroLibraryPoolTests
    {
        // Bullet(A) ─ Core(B)
        static GameObject Prefab()
        {
            var bullet = new GameObject("Bullet", typeof(ObjMarkA));
            new GameObject("Core", typeof(ObjMarkB)).transform.SetParent(bullet.transform, false);
            return bullet;
        }

        [Fact]
        public void UnionSetHandsOutPrefabCopiesAndTakesThemBackByAnyChild()
        {
            GameObject prefab = null;
            Transform box = null;
            EngineHost.Boot(() => { prefab = Prefab(); box = new GameObject("Box").transform; });
            var set = new PoolUnionSet(prefab, box);
            set.Init();

            // DirectlyGet returns the copy and its root component. IndirectGet finds the component
            // in a child, here Core, whose parent is the copy's root.
            var first = set.DirectlyGet(out ObjMarkA a);
            Assert.Same(first, a.gameObject);
            var second = set.IndirectGet(out ObjMarkB core);
            Assert.Equal("Core", core.name);
            Assert.Same(second.transform, core.transform.parent);
            // Copies are placed under the set's parent in the order they were taken.
            Assert.Equal(new[] { first, second }, box.GetChildrenGameObject());
            Assert.Equal(new[] { first, second }.ToHashSet(), set.GetAllActive().ToHashSet());

            // Releasing through the child component finds the copy and deactivates it. After that,
            // IsPooled reports false and a second release by the root returns false.
            Assert.True(set.IndirectRelease(core));
            Assert.False(second.activeSelf);
            Assert.False(set.IsPooled(second));
            Assert.False(set.DirectlyRelease(second));

            // Between StartPostpone and EndPostpone, each GetByPostpone returns the same copy,
            // here the one just released, with its ObjMarkA. After EndPostpone the call throws and
            // the held copy stays active.
            set.StartPostpone();
            var held = set.GetByPostpone(out ObjMarkA heldA);
            Assert.Same(second, held);
            Assert.Same(held, set.GetByPostpone());
            Assert.Same(held.GetComponent<ObjMarkA>(), heldA);
            set.EndPostpone();
            Assert.Throws<Exception>(() => set.GetByPostpone());
            Assert.True(held.activeSelf);

            // ReleaseAll deactivates every copy and empties the active list, and released copies
            // carry HideInInspector in their hide flags.
            set.ReleaseAll();
            Assert.Empty(set.GetAllActive());
            Assert.False(first.activeSelf || second.activeSelf);
            Assert.True((first.hideFlags & HideFlags.HideInInspector) != 0);
        }

        [Fact]
        public void UnionSetRefusesForeignObjectsAndNeedsAPrefab()
        {
            GameObject prefab = null;
            EngineHost.Boot(() => prefab = Prefab());
            Assert.Throws<ArgumentNullException>(() => new PoolUnionSet(null, null).Init());

            var set = new PoolUnionSet(prefab, null);
            var other = new PoolUnionSet(prefab, null);
            // A null parent makes Init log a warning, yet the set still hands out copies.
            Assert.Contains("[Warning]", Capture(set.Init));
            other.Init();

            int got = 0;
            // joinOnGet runs once per copy, so taking three copies calls it three times, and each
            // yields its Core component.
            set.joinOnGet = (go, i) => got++;
            var taken = set.GetWithAccompany<ObjMarkB>(3).ToList();
            Assert.Equal(3, got);
            Assert.All(taken, b => Assert.Equal("Core", b.name));

            // A copy from another set is refused even though it comes from the same prefab, and it
            // stays active; the prefab itself is refused too, and only the owning set accepts the
            // copy.
            var stranger = other.Get();
            var strangerCore = stranger.GetComponentInChildren<ObjMarkB>();
            Assert.False(set.IndirectRelease(strangerCore));
            Assert.True(stranger.activeSelf);
            Assert.False(set.IndirectRelease(prefab.GetComponent<ObjMarkA>()));
            Assert.True(other.IndirectRelease(strangerCore));
        }

        [Fact]
        public void OrderedPoolNumbersActiveObjectsAndReleasesThemAll()
        {
            GameObject prefab = null;
            Transform row = null;
            EngineHost.Boot(() => { prefab = Prefab(); row = new GameObject("Row").transform; });
            var seen = new List<int>();
            var setting = new MacroPool.ObjectPoolSetting<ObjMarkA>();
            // The fifth argument gets each component as it is handed out, along with its index.
            // The setting passed last records the pool and its active objects.
            var pool = MacroPool.CreatObjectInOrderPool(prefab, row, g => g.GetComponent<ObjMarkA>(), c => c.gameObject,
                (c, i) => seen.Add(i), null, null, setting);

            var items = new[] { pool.Get(), pool.Get(), pool.Get() };
            // Indices count up from 0 in the order of Get.
            Assert.Equal(new[] { 0, 1, 2 }, seen);
            Assert.All(items, c => Assert.Same(row, c.transform.parent));
            // An active object's pair holds its index, here 2 for the third one.
            Assert.True(setting.TryGetTargetPair(items[2], out var pair));
            Assert.Equal(2, pair.index);

            // A released object is marked inactive and loses its pair, and the setting then
            // enumerates the remaining active objects in order.
            pool.Release(items[1]);
            Assert.True(setting.IsTargetInactive(items[1]));
            Assert.False(setting.TryGetTargetPair(items[1], out _));
            Assert.Equal(new[] { items[0], items[2] }, setting);

            // The setting's ReleaseAll empties it, deactivates every object and drops the pool's
            // active count to 0. The next Get reuses one of those objects and numbering restarts
            // at 0.
            setting.ReleaseAll();
            Assert.Empty(setting);
            Assert.All(items, c => Assert.True(setting.IsTargetInactive(c) && !c.gameObject.activeSelf));
            Assert.Equal(0, pool.CountActive);

            var again = pool.Get();
            Assert.Contains(again, items);
            Assert.Equal(0, seen.Last());

            // Building a second pool on a setting that already has one logs an error, and the
            // setting keeps the first pool.
            string log = Capture(() => MacroPool.CreatObjectInOrderPool(prefab, row, g => g.GetComponent<ObjMarkA>(), c => c.gameObject, null, null, null, setting));
            Assert.Contains("[Error]", log);
            Assert.Same(pool, setting.objectPool);
        }

        [Fact]
        public void SimplePoolActivatesOnGetHidesOnReleaseAndDestroysPastMaxSize()
        {
            GameObject prefab = null;
            EngineHost.Boot(() => prefab = Prefab());
            Func<GameObject, ObjMarkA> getA = g => g.GetComponent<ObjMarkA>();
            // Each of the three calls passes one null argument and is refused with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => MacroPool.CreatSimplePool<ObjMarkA>(null));
            Assert.Throws<ArgumentNullException>(() => MacroPool.CreatSimplePool<ObjMarkA>(prefab, null, c => c.gameObject));
            Assert.Throws<ArgumentNullException>(() => MacroPool.CreatSimplePool<ObjMarkA>(prefab, getA, null));

            int gets = 0, releases = 0;
            // With maxSize 1, only one released object is kept: after a frame y is destroyed while
            // x survives.
            var pool = MacroPool.CreatSimplePool<ObjMarkA>(prefab, c => gets++, c => releases++, maxSize: 1);
            var x = pool.Get();
            var y = pool.Get();
            Assert.NotSame(x, y);
            // x gets HideInHierarchy here so it can be seen that the next Get clears its hide
            // flags and reactivates it.
            x.gameObject.hideFlags = HideFlags.HideInHierarchy;
            pool.Release(x);
            pool.Release(y);
            Assert.Equal((2, 2), (gets, releases));
            Assert.False(x.gameObject.activeSelf);
            EngineHost.Frame();
            Assert.True(y == null);
            Assert.False(x == null);

            Assert.Same(x, pool.Get());
            Assert.True(x.gameObject.activeSelf);
            Assert.Equal(HideFlags.None, x.gameObject.hideFlags);
        }
    }
}
