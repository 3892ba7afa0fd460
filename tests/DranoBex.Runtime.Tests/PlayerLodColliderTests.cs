/*
 * Covers the level-of-detail collider components: how OnValidate renumbers the levels on one
 * GameObject, how a level orders against other levels and values through CompareTo, and the
 * private static collision checks between boxes and spheres. Private members are reached through
 * the Hidden flags, and each level's bounds come from BoundSize.
 */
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
        /// <summary>
        /// These flags cover the private static checks as well as private instance members such as
        /// OnValidate and the sphere's radius field.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static T Level<T>(Vector3 center, Vector3 size) where T : LodColliderBase
        {
            var level = new GameObject(typeof(T).Name).AddComponent<T>();
            level.BoundSize = new Bounds(center, size);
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
            // Ordering by the old numbers (near 2, added 3, far 5) gives 1, 2 and 3.
            Assert.Equal(new[] { 3, 1, 2 }, new[] { far.SeqLevels, near.SeqLevels, added.SeqLevels });

            var sorted = new List<LodColliderBase> { far, added, near };
            // The sort orders the levels by their SeqLevels numbers.
            sorted.Sort();
            Assert.Equal(new LodColliderBase[] { near, added, far }, sorted);
        }

        [Fact]
        public void ComparesWithOtherValuesAsALevel()
        {
            var level = Level<LodBoxCollider>(Vector3.zero, Vector3.one);
            level.SeqLevels = 2;
            Assert.True(level.CompareTo(null) > 0);
            // An int is compared as a level number, so a level of 2 against 3 is negative.
            Assert.True(level.CompareTo(3) < 0);
            Assert.Throws<ArgumentException>(() => level.CompareTo("near"));
        }

        [Fact]
        public void BoxesMeetOnTheirEnabledAxesAndSpheresMeetBoxesAnywhere()
        {
            bool Boxes(LodBoxCollider a, LodBoxCollider b) => (bool)typeof(LodBoxCollider).GetMethod("CheckCollision", Hidden).Invoke(null, new object[] { a, b });
            var left = Level<LodBoxCollider>(Vector3.zero, Vector3.one * 2);
            // Left spans -1..1 on each axis. Right spans 0.5..2.5 on x and 4..6 on y, so only y
            // keeps them apart.
            var right = Level<LodBoxCollider>(new Vector3(1.5f, 5, 0), Vector3.one * 2);
            // The default axes leave y out: the boxes meet on x and z.
            Assert.True(Boxes(left, right));
            left.EnableCollisionAxis = right.EnableCollisionAxis = new Bool3(1, 1, 1);
            Assert.False(Boxes(left, right));
            // Moving right to span 0..2 on y makes it overlap left on all three axes.
            right.BoundSize = new Bounds(new Vector3(1.5f, 1, 0), Vector3.one * 2);
            Assert.True(Boxes(left, right));

            // The box at (10, 0, 0) is nearest the sphere at (11, 0, 0).
            var sphere = Level<LodSphereCollider>(new Vector3(12, 0, 0), Vector3.zero);
            typeof(LodSphereCollider).GetField("radius", Hidden).SetValue(sphere, 1.5f);
            var box = Level<LodBoxCollider>(new Vector3(10, 0, 0), Vector3.one * 2);
            // CheckCollision is chosen by its (sphere, box) parameter list.
            var check = typeof(LodSphereCollider).GetMethod("CheckCollision", Hidden, null, new[] { typeof(LodSphereCollider), typeof(LodBoxCollider) }, null);
            // The box spans 9..11 on x, so its nearest point is 1 from the sphere's centre at 12,
            // inside the radius of 1.5.
            Assert.True((bool)check.Invoke(null, new object[] { sphere, box }));
            sphere.BoundSize = new Bounds(new Vector3(13, 0, 0), Vector3.zero);
            // With the centre at 13 the gap grows to 2, beyond the radius.
            Assert.False((bool)check.Invoke(null, new object[] { sphere, box }));
        }
    }
}
