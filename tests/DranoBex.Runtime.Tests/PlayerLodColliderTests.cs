using System;
using System.Collections.Generic;
using System.Reflection;
using DranoBex.Runtime.CollisionLOD;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class PlayerLodColliderTests : PlayerScene
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        // The overlap checks are private statics of the collider classes.
        static bool Collide(System.Type owner, LodColliderBase a, LodColliderBase b) =>
            (bool)owner.GetMethod("CheckCollision", Hidden, null, new[] { a.GetType(), b.GetType() }, null).Invoke(null, new object[] { a, b });

        static T Level<T>(Vector3 center, Vector3 size, float radius = 0) where T : LodColliderBase
        {
            var level = new GameObject(typeof(T).Name).AddComponent<T>();
            level.BoundSize = new Bounds(center, size);
            if (level is LodSphereCollider) typeof(LodSphereCollider).GetField("radius", Hidden).SetValue(level, radius);
            return level;
        }

        [Fact]
        public void ValidationRenumbersTheLevelsInOrder()
        {
            var go = new GameObject("Rock");
            var far = go.AddComponent<LodBoxCollider>();
            var near = go.AddComponent<LodSphereCollider>();
            var added = go.AddComponent<LodBoxCollider>();
            far.SeqLevels = 5;
            near.SeqLevels = 2;

            // The editor's OnValidate on the new level: unset (-1) takes the count, 3, then all become 1..n.
            typeof(LodColliderBase).GetMethod("OnValidate", Hidden).Invoke(added, null);
            Assert.Equal(new[] { 3, 1, 2 }, new[] { far.SeqLevels, near.SeqLevels, added.SeqLevels });

            var sorted = new List<LodColliderBase> { far, added, near };
            sorted.Sort();
            Assert.Equal(new LodColliderBase[] { near, added, far }, sorted);
        }

        [Fact]
        public void ComparesWithOtherValuesAsALevel()
        {
            var level = Level<LodBoxCollider>(Vector3.zero, Vector3.one);
            level.SeqLevels = 2;
            Assert.True(level.CompareTo(null) > 0);
            Assert.True(level.CompareTo(3) < 0);
            Assert.Throws<ArgumentException>(() => level.CompareTo("near"));
        }

        [Fact]
        public void BoxesCollideOnlyWithEveryAxisEnabled()
        {
            var a = Level<LodBoxCollider>(Vector3.zero, new Vector3(2, 2, 2));
            var touching = Level<LodBoxCollider>(new Vector3(2, 0, 0), new Vector3(2, 2, 2));
            var apart = Level<LodBoxCollider>(new Vector3(2.5f, 0, 0), new Vector3(2, 2, 2));
            Assert.False(Collide(typeof(LodBoxCollider), a, touching));

            a.EnableCollisionAxis = touching.EnableCollisionAxis = apart.EnableCollisionAxis = new Bool3(1, 1, 1);
            Assert.True(Collide(typeof(LodBoxCollider), a, touching));
            Assert.False(Collide(typeof(LodBoxCollider), a, apart));
        }

        [Fact]
        public void SpheresCollideWithSpheresAndTheNearestPointOfABox()
        {
            var one = Level<LodSphereCollider>(Vector3.zero, Vector3.zero, 1);
            var touching = Level<LodSphereCollider>(new Vector3(0, 2, 0), Vector3.zero, 1);
            var overlapping = Level<LodSphereCollider>(new Vector3(0, 1.9f, 0), Vector3.zero, 1);
            Assert.False(Collide(typeof(LodSphereCollider), one, touching));
            Assert.True(Collide(typeof(LodSphereCollider), one, overlapping));

            // Box from (9, -1, -1) to (11, 1, 1): nearest to (12, 0, 0) is (11, 0, 0), 1 away.
            var box = Level<LodBoxCollider>(new Vector3(10, 0, 0), new Vector3(2, 2, 2));
            Assert.True(Collide(typeof(LodSphereCollider), Level<LodSphereCollider>(new Vector3(12, 0, 0), Vector3.zero, 1.5f), box));
            Assert.False(Collide(typeof(LodSphereCollider), Level<LodSphereCollider>(new Vector3(12.6f, 0, 0), Vector3.zero, 1.5f), box));
        }
    }
}
