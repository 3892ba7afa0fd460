/*
 * Covers the snapshots of RalneviaMonoBehaviour and RalneviaManagementBehaviour, which cache
 * members by case-insensitive key until SetDirty. It also covers the coloured DebugLog helpers and
 * RalneviaJumpWire's lookup of components by name or mapped alias. Last come the ToString and
 * equality of AnonymousMono members.
 */
using System;
using System.Collections.Generic;
using DranoBex.Runtime.Type.Weakly;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TbStats : RalneviaMonoBehaviour
    {
        public int hp = 3;
        public string note;
        public float Speed { get; set; } = 1.5f;
        public void MarkDirty() => SetDirty();
    }
    public class TbManaged : RalneviaManagementBehaviour
    {
        public int level = 7;
        public void MarkDirty() => SetDirty();
    }
    public class TbJumpTarget : MonoBehaviour { }

    public class TypeBaseSnapshotTests
    {
        [Fact]
        public void SnapshotReadsMembersByKeyUntilItIsMarkedDirty()
        {
            EngineHost.Boot();
            var stats = new GameObject("Stats").AddComponent<TbStats>();
            // Keys ignore case and cover fields, properties such as Speed, and the GameObject
            // name. A null field such as note is left out.
            Assert.Equal(3, stats["HP"]);
            Assert.Equal(1.5f, stats["speed"]);
            Assert.Equal("Stats", stats["name"]);
            Assert.False(stats.GetSnapshoot().ContainsKey("note"));

            // The snapshot is built once and kept, so a later field change stays invisible until
            // MarkDirty calls SetDirty.
            stats.hp = 5;
            Assert.Equal(3, stats["hp"]);
            stats.MarkDirty();
            Assert.Equal(5, stats["hp"]);
            stats.hp = 8;
            var before = stats.GetSnapshoot();
            Assert.Equal(5, before["hp"]);
            // Passing true builds a fresh snapshot holding 8 without replacing the cached one,
            // which still holds 5.
            Assert.Equal(8, stats.GetSnapshoot(true)["hp"]);
            Assert.Same(before, stats.GetSnapshoot());

            // Writing through the indexer edits only the snapshot, so the field keeps 8 and the
            // next rebuild replaces 42.
            stats["hp"] = 42;
            Assert.Equal(42, stats["hp"]);
            Assert.Equal(8, stats.hp);
            stats.MarkDirty();
            Assert.Equal(8, stats["hp"]);
        }

        [Fact]
        public void ManagementSnapshotAndSeriousLogHelpers()
        {
            EngineHost.Boot();
            var managed = new GameObject("Mgr").AddComponent<TbManaged>();
            Assert.Equal(7, managed["LEVEL"]);
            managed.level = 9;
            Assert.Equal(7, managed["level"]);
            managed.MarkDirty();
            Assert.Equal(9, managed["level"]);
            managed["level"] = 1;
            Assert.Equal(1, managed.GetSnapshoot()["level"]);
            Assert.Equal(9, managed.level);
            // A missing key throws KeyNotFoundException rather than returning a default.
            Assert.Throws<KeyNotFoundException>(() => managed["missing"]);

            var log = TestLog.Capture(() =>
            {
                managed.DebugLog("fine");
                managed.DebugLogWarning("careful");
                managed.DebugLogError("bad");
                managed.DebugLogAssertion("check");
                managed.DebugLogException(new InvalidOperationException("boom"));
            });
            // Each level prefixes [Log], wraps the text in its own colour tag and appends the
            // object name. An exception prints its message followed by a white colour block.
            Assert.Contains("[Log] <color=#F0F0F0>fine</color> (Mgr)", log);
            Assert.Contains("[Log] <color=#FFC107>careful</color> (Mgr)", log);
            Assert.Contains("[Log] <color=#FF534A>bad</color> (Mgr)", log);
            Assert.Contains("[Log] <color=#C4C4C4>check</color> (Mgr)", log);
            Assert.Contains("[Log] <color=#FF534A>boom\n<color=white></color></color> (Mgr)", log);
        }

        [Fact]
        public void JumpWireFindsComponentsByMappedNameAndAnonymousMembersPrint()
        {
            EngineHost.Boot();
            var hero = new GameObject("Hero").AddComponent<TbJumpTarget>();
            RalneviaJumpwire.SetMapping("tb-player", "Hero");
            // Names and aliases match regardless of case, and the alias tb-player resolves to the
            // object named Hero.
            Assert.Same(hero, RalneviaJumpWire<TbJumpTarget>.GetInstance("TB-PLAYER"));
            Assert.Same(hero, RalneviaJumpWire<TbJumpTarget>.GetInstance("hero"));
            Assert.Same(hero, RalneviaJumpWire<TbJumpTarget>.Instance);
            // After these lookups, namePair is keyed by both Hero and hero.
            Assert.Equal(new[] { "Hero", "hero" }, RalneviaJumpWire<TbJumpTarget>.namePair.Keys);
            TbJumpTarget villain = hero;
            // An unknown name logs an error and returns null.
            Assert.Contains("[Error] 无法找到Villain对应的TbJumpTarget实例", TestLog.Capture(() => villain = RalneviaJumpWire<TbJumpTarget>.GetInstance("Villain")));
            Assert.Null(villain);
            // Mapping an existing alias again, even in other case, throws ArgumentException.
            Assert.Throws<ArgumentException>(() => RalneviaJumpwire.SetMapping("TB-PLAYER", "Other"));

            var mono = new GameObject("Anon").AddComponent<AnonymousMono>();
            var field = new AnonymousMono.AnonyField(mono, "hp", 3);
            // ToString joins object name, member name and value. Equals compares the held value,
            // so two fields with 3 are equal and a null value equals null.
            Assert.Equal("Anon::hp = 3", field.ToString());
            Assert.True(field.Equals(3));
            Assert.Equal(field, new AnonymousMono.AnonyField(mono, "hp", 3));
            Assert.True(new AnonymousMono.AnonyField(mono, "none", null).Equals(null));
            // A method member prints nothing after the equals sign.
            Assert.Equal("Anon::jump = ", new AnonymousMono.AnonyMethod(mono, "jump", _ => { }).ToString());
        }
    }
}
