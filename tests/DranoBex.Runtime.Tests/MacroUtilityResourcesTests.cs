/*
 * Checks MacroResources, which finds assets by name in a static cache kept per requested type.
 * LoadFile fills a type's cache from Resources on that type's first load, AddObejctToCache and
 * RemoveObjectFromCache edit it, and CleanCache empties it, so each test cleans before and after.
 * Lookups compare the last path segment with asset names and also see assets of derived types.
 */
using System;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// UtilityWeapon derives from UtilityItem, so the item cache also finds weapons; UtilityCard is
    /// in no Resources path and has no root path.
    /// </summary>
    public class UtilityItem : ScriptableObject { }
    public class UtilityWeapon : UtilityItem { }
    public class UtilityCard : ScriptableObject { }

    public class MacroUtilityResourcesTests
    {
        /// <summary>
        /// The name set here is what LoadFile and the cache match.
        /// </summary>
        static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = (T)ScriptableObject.CreateInstance(typeof(T));
            asset.name = name;
            return asset;
        }

        [Fact]
        public void LoadFileFindsAnAssetOfResourcesByNameAndCachesTheType()
        {
            MacroResources.CleanCache();
            try
            {
                var shield = Asset<UtilityItem>("Shield");
                var sword = Asset<UtilityWeapon>("Sword");
                Resources.Add("Items/Shield", shield);
                Resources.Add("Items/Weapons/Sword", sword);

                Assert.True("Items/Shield".LoadFile<UtilityItem>(out var got));
                Assert.Same(shield, got);
                // Only "Sword", after the last slash, is compared, and the UtilityWeapon asset is
                // found through its base type.
                Assert.True("Elsewhere/Sword".LoadFile<UtilityItem>(out got));
                Assert.Same(sword, got);
                Assert.False("Axe".LoadFile<UtilityItem>(out got));
                Assert.Null(got);

                // The cache of a type is trusted once built: a later asset is not seen until cleaned.
                var bow = Asset<UtilityItem>("Bow");
                Resources.Add("Items/Bow", bow);
                Assert.False("Bow".LoadFile<UtilityItem>(out _));
                Asset<UtilityWeapon>("Dagger").AddObejctToCache(); // by hand, before the first load of the type
                // Sword is still found, so a cache begun by hand is filled from Resources at the
                // type's first load. Shield, a plain UtilityItem, is not a UtilityWeapon.
                Assert.True("Sword".LoadFile<UtilityWeapon>(out _));
                Assert.False("Shield".LoadFile<UtilityWeapon>(out _));
                MacroResources.CleanCache();
                Assert.True("Bow".LoadFile<UtilityItem>(out got));
                Assert.Same(bow, got);
            }
            finally { MacroResources.CleanCache(); }
        }

        [Fact]
        public void AssetsAreAddedToAndRemovedFromTheCacheOfTheirStaticType()
        {
            MacroResources.CleanCache();
            try
            {
                var ace = Asset<UtilityCard>("Ace");
                Assert.False("Ace".LoadFile<UtilityCard>(out _));
                ace.AddObejctToCache();
                Assert.True("Ace".LoadFile<UtilityCard>(out var got));
                Assert.Same(ace, got);
                // A second UtilityCard named Ace in the same cache throws.
                Assert.Throws<ArgumentException>(() => Asset<UtilityCard>("Ace").AddObejctToCache());

                ace.RemoveObjectFromCache();
                // Once removed, Ace is gone; the next line removes it again under Texture2D, a
                // type with no such entry, without throwing.
                Assert.False("Ace".LoadFile<UtilityCard>(out _));
                "Ace".RemoveObjectFromCache(typeof(Texture2D));

                UnityEngine.Object asBase = Asset<UtilityCard>("King");
                // The entry goes under the variable's static type UnityEngine.Object, so a load of
                // UtilityCard misses it and a load of UnityEngine.Object finds it.
                asBase.AddObejctToCache();
                Assert.False("King".LoadFile<UtilityCard>(out _));
                Assert.True("King".LoadFile<UnityEngine.Object>(out var king));
                Assert.Same(asBase, king);
            }
            finally { MacroResources.CleanCache(); }
        }

        [Fact]
        public void RootPathIsLookedUpByTheShortTypeName()
        {
            Assert.True(MacroResources.GetFileRootPath<GameObject>(out var path));
            Assert.Equal("Prefab", path);

            // UtilityCard has no root path: the lookup returns false, sets path to null and logs
            // an error naming the type.
            var log = TestLog.Capture(() => Assert.False(MacroResources.GetFileRootPath(typeof(UtilityCard), out path)));
            Assert.Null(path);
            Assert.Contains("[Error] 在Resources中加载UtilityCard时并未找到一个有效的根路径", log);
        }
    }
}
