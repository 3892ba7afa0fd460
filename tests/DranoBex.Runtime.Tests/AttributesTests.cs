using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Deconstruction.Type.Peculiarity;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.CustomEditor.MenuAttribute;
using Xunit;
using static DranoBex.Runtime.Tests.TestLog;

namespace DranoBex.Runtime.Tests
{
    public class AttributesPanel
    {
        [Rename("速度")] public float speed;
        public float height;
        /// <summary>
        /// This field is private and static, yet GetFieldName still returns its new name below.
        /// </summary>
        [Rename("隐藏")] private static int hidden = 0;
        [CanFindProperty("attributes-hp")] public int health;
    }

    public class AttributesPanelChild : AttributesPanel
    {
        [CanFindProperty("attributes-mp")] public int mana;
    }

    public class AttributesMenu
    {
        [CusMeProperty("Player/Speed")] public float speed = 1.5f;
        [CusMeCallable("Player/Jump")] public Action jump;
        [CusMeProperty("Player/Secret")] private int secret = 0;
        public int plain;
    }

    [CanFindClass("attributes-enemy")] public class AttributesEnemy { }
    public class AttributesEnemyChild : AttributesEnemy { }
    [CanFindClass] public class AttributesPlain { }

    public class AttributesTests
    {
        [Fact]
        public void RenamedFieldsShowTheirNewName()
        {
            Assert.Equal("速度", RenameAttribute.GetFieldName<AttributesPanel>("speed"));
            Assert.Equal("速度", RenameAttribute.GetFieldGUIContent<AttributesPanel>("speed").text);
            // A field without Rename falls back to its own field name.
            Assert.Equal("height", RenameAttribute.GetFieldGUIContent<AttributesPanel>("height").text);
            Assert.Equal("隐藏", RenameAttribute.GetFieldName<AttributesPanel>("hidden"));
        }

        [Fact]
        public void PropertyTagsCanBeReadAgain()
        {
            try
            {
                // Read twice, so the second lookup must give the instance that
                // GlobalAttributeTagPair now holds under the tag.
                var first = CanFindPropertyAttribute.GetMyAttribute<CanFindPropertyAttribute>(typeof(AttributesPanel), "health");
                var again = CanFindPropertyAttribute.GetMyAttribute<CanFindPropertyAttribute>(typeof(AttributesPanel), "health");
                Assert.Equal("attributes-hp", again.PropertyTag);
                Assert.Same(again, CanFindPropertyAttribute.GlobalAttributeTagPair["attributes-hp"]);

                object child = new AttributesPanelChild();
                Assert.Equal("attributes-mp", CanFindPropertyAttribute.GetMyAttribute<CanFindPropertyAttribute>(child, "mana").PropertyTag);
                // height has no CanFindProperty attribute, so the lookup gives null.
                Assert.Null(CanFindPropertyAttribute.GetMyAttribute<CanFindPropertyAttribute>(child, "height"));

                // The scan registers by tag; "health" is found on the panel and again on its child.
                typeof(CanFindPropertyAttribute).GetMethod("FictionRelevancy", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { typeof(AttributesPanel).Assembly });
                Assert.Equal("attributes-hp", CanFindPropertyAttribute.GlobalAttributeTagPair["attributes-hp"].PropertyTag);
                // No entry is keyed by a field name, even though the scan meets "health" twice.
                Assert.False(CanFindPropertyAttribute.GlobalAttributeTagPair.ContainsKey("health"));
            }
            finally
            {
                // GlobalAttributeTagPair is static and outlives this test. Removing both tags
                // keeps later tests from seeing them.
                CanFindPropertyAttribute.GlobalAttributeTagPair.Remove("attributes-hp");
                CanFindPropertyAttribute.GlobalAttributeTagPair.Remove("attributes-mp");
            }
        }

        [Fact]
        public void TheMenuManagerFindsReadsAndWritesMarkedFields()
        {
            var menu = new AttributesMenu();
            // A second instance of the same type shows that the values are bound per instance.
            var other = new AttributesMenu();
            var manager = new CusMeManagerment();
            manager.AddTarget(menu);
            manager.AddTarget(other);

            Assert.True(manager.FindCustomeInfo(menu, "Player/Speed", out var info));
            Assert.Equal(1.5f, info.FieldValue);
            // Writing through the info sets the field on menu only, so other keeps 1.5.
            info.FieldValue = 3f;
            Assert.Equal(3f, menu.speed);
            Assert.Equal(1.5f, other.speed);

            Assert.True(CusMeManagerment.TryFindAttribute<CusMePropertyAttribute>(menu, "speed", out var field, out var attribute));
            Assert.Equal("speed", field.Name);
            Assert.Equal(new[] { "Player", "Speed" }, attribute.EachTagPath);
            // Looking up by attribute gives the same info object as looking up by path.
            Assert.True(manager.FindCustomeInfo(menu, attribute, out var byAttribute));
            Assert.Same(info, byAttribute);
            // speed carries only the property attribute, so asking for the callable one fails.
            Assert.False(CusMeManagerment.TryFindAttribute<CusMeCallableAttribute>(menu, "speed", out _, out _));

            // The private field carries the attribute, but only public fields are registered.
            Assert.True(CusMeManagerment.TryFindAttribute<CusMePropertyAttribute>(menu, "secret", out _, out _));
            Assert.False(manager.FindCustomeInfo(menu, "Player/Secret", out _));
            Assert.True(manager.FindCustomeInfo(menu, "Player/Jump", out var jump));
            Action act = () => { };
            // A delegate field is read and written like a value field.
            jump.FieldValue = act;
            Assert.Same(act, menu.jump);

            // Adding a target a second time logs one duplicate error for each registered field
            // (Speed and Jump), and the values stay as they were.
            string log = Capture(() => manager.AddTarget(menu));
            Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("[Error] 存在同名的属性特性项")));
            Assert.Equal(3f, menu.speed);

            manager.RemoveTarget(menu);
            Assert.False(manager.FindCustomeInfo(menu, "Player/Speed", out _));
            Assert.True(manager.FindCustomeInfo(other, "Player/Speed", out _));
            // A second removal logs an error that names the path.
            log = Capture(() => manager.RemoveTarget(menu));
            Assert.Contains("[Error] 属性管理器中特性项 “Player/Speed” 在准备移除之前就被移除。", log);

            // An info with no target throws on read, and one with no field throws on write.
            var orphan = new CustomeInfo(field, attribute, null);
            Assert.Throws<InvalidOperationException>(() => orphan.FieldValue);
            Assert.Throws<InvalidOperationException>(() => new CustomeInfo(null, attribute, menu).FieldValue = 1f);
        }

        [Fact]
        public void TaggedClassesAreFoundInAnAssembly()
        {
            var here = AssemblyHelper.GetAssembly(AssemblyHelper.CanBeFindAssemblyType.Invest, typeof(AttributesTests));
            Assert.Same(typeof(AttributesTests).Assembly, here);

            Assert.Equal(new[] { typeof(AttributesEnemy) }, CanFindClassAttribute.GetTypeInAssembly("attributes-enemy", here));
            // Tag matching is case-sensitive.
            Assert.Empty(CanFindClassAttribute.GetTypeInAssembly("Attributes-Enemy", here));
            var all = CanFindClassAttribute.GetTypeInAssembly(here).ToList();
            // AttributesEnemyChild is absent, and AttributesPlain counts even though it has no
            // tag.
            Assert.Equal(new[] { typeof(AttributesEnemy), typeof(AttributesPlain) }, all.OrderBy(t => t.Name));

            Assert.Equal(new[] { "attributes-enemy" }, new AttributesEnemy().GetClassCanFindTag());
            // A subclass without its own attribute reports no tag, and an attribute given no tag
            // reports an empty string.
            Assert.Empty(new AttributesEnemyChild().GetClassCanFindTag());
            Assert.Equal(new[] { "" }, typeof(AttributesPlain).GetClassCanFindTag());
        }
    }
}
