/*
 * Exercises MacroReflection on small sample types. The areas covered are tagged fields and
 * properties, by-name method calls with argument checks and defaults, by-name member reads and
 * writes, instance creation, default values, conversions, and copying fields or properties through
 * key–value snapshots. ReflSample mixes public and private, tagged and untagged members, plus
 * overloads that the by-name calls must choose between. ReflSource, ReflTarget and ReflMismatch
 * provide matching and clashing member types for the reflection-based conversion. Log output is
 * captured with TestLog.Capture to check warnings and errors.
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
    /// The tag is allowed on any member, and Note is the text the tag tests read back.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ReflTagAttribute : Attribute
    {
        public string Note;
        public ReflTagAttribute(string note) => Note = note;
    }

    /// <summary>
    /// label, Twice and Count are private yet are read and called by name below; calls records the
    /// side effects of Count and Add.
    /// </summary>
    public class ReflSample
    {
        [ReflTag("hp")] public int health = 7;
        [ReflTag("nm")] private string label = "x";
        public float speed = 1.5f;
        [ReflTag("lv")] public int Level { get; set; } = 3;
        /// <summary>
        /// Computed is get-only: snapshots read it, but the property restore leaves it out.
        /// </summary>
        public int Computed => health * 10;
        public int calls;
        private int Twice(int v) => v * 2;
        private int Count() => ++calls;
        public static string Greet(string who, string punct = "!") => "hi " + who + punct;
        public void Fail() => throw new InvalidOperationException("boom");
        public void Add() => calls += 100;
        public void Add(int v) => calls += v;
        public string Say() => "nothing";
        public string Say(string word) => word ?? "null";
    }

    /// <summary>
    /// Abstract, so the default filler leaves a field of this type null.
    /// </summary>
    public abstract class ReflShape { public ReflShape() { } }
    /// <summary>
    /// One field of each kind that the default filler meets: a string, an array, an abstract type
    /// and a concrete class.
    /// </summary>
    public class ReflHolder { public string name = "n"; public int[] list = { 1 }; public ReflShape shape; public ReflTarget target; }

    public struct ReflPoint { public int x, y; }

    /// <summary>
    /// health and Label match ReflTarget by name and type, and extra has no counterpart there.
    /// ReflMismatch declares health as a string, so converting a ReflSource to it throws.
    /// </summary>
    public class ReflSource { public int health = 9; public string Label { get; set; } = "src"; public double extra = 2; }
    public class ReflTarget { public int health; public string Label { get; set; } }
    public class ReflMismatch { public string health; }

    public class ReflAsset : ScriptableObject { }

    public class MacroLibraryReflectionTests
    {
        [Fact]
        public void ReflectionReadsTagsInvokesByNameAndCopiesMembers()
        {
            EngineHost.Boot();
            var sample = new ReflSample();

            // The public and the private tagged fields come back with their values, and the
            // untagged speed does not; the results are sorted before comparing.
            var tagged = sample.GetTargetRuntimeFieldsValueWithAttribute<ReflTagAttribute>().Select(p => $"{p.Item2.Note}={p.Item1}").OrderBy(s => s);
            Assert.Equal(new[] { "hp=7", "nm=x" }, tagged);
            Assert.Equal(new[] { "lv=3" }, sample.GetTargetRuntimePropertiesValueWithAttribute<ReflTagAttribute>().Select(p => $"{p.Item2.Note}={p.Item1}"));

            // A private instance method is found by name, and 21 doubles to 42.
            Assert.Equal(42, MacroReflection.OverridingInvoke<ReflSample, int>("Twice", sample, 21));
            // The safe form reports success and passes back the return value, 1 from Count's first
            // call.
            Assert.True(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Count", out int count, sample));
            Assert.Equal(1, count);

            // The private field label is written and then read back by name.
            Assert.True(sample.SetSoftInterface("label", "renamed"));
            Assert.True(sample.GetSoftInterface("label", out string label));
            Assert.Equal("renamed", label);

            // The struct comes back with its default value, so x is 0.
            var point = MacroReflection.OverridingInstance<ReflPoint>();
            Assert.Equal(0, point.x);
            // Both a MonoBehaviour and a ScriptableObject type are created.
            Assert.IsType<ObjMarkA>(MacroReflection.CreateInstance(typeof(ObjMarkA)));
            Assert.IsType<ReflAsset>(MacroReflection.CreateInstance(typeof(ReflAsset)));

            Assert.True(MacroReflection.OverridingConvert("12", out int twelve));
            Assert.Equal(12, twelve);
            // Members with the same name and type are copied: health from the field and Label from
            // the property.
            var converted = MacroReflection.ConvertUsingReflection<ReflTarget>(new ReflSource());
            Assert.Equal((9, "src"), (converted.health, converted.Label));

            var copy = new ReflSample { health = 1, speed = 0 };
            // Every field of sample is copied, including calls, which Count raised to 1; Level is
            // 3 in both objects.
            MacroReflection.SetFieldsFromAnonymousSnapshoot(copy, MacroReflection.GetFieldsAnonymousSnapshoot(sample));
            Assert.Equal((7, 1.5f, 3, 1), (copy.health, copy.speed, copy.Level, copy.calls));

            // Exactly the two handle types are assignable; the names are sorted before comparing.
            Assert.Equal(new[] { "WebGLHandle", "WindowsHandle" }, MacroReflection.GetAllAssignableTypeInExecuteAssembly<MacroFile.CrossPlatformFileHandle>().Select(t => t.Name).OrderBy(n => n));
            Assert.True(typeof(ReflSample).CheckTypeIs(TypeCast.IsClass | TypeCast.IsPublic));
        }

        [Fact]
        public void InvokeByNameFillsDefaultsUnwrapsErrorsAndSafeInvokeRejectsBadArguments()
        {
            var sample = new ReflSample();

            // The optional argument falls back to its default "!", and the static method takes a
            // null target.
            Assert.Equal("hi bob!", MacroReflection.OverridingInvoke<ReflSample, string>("Greet", null, "bob"));
            Assert.Equal("hi bob?", MacroReflection.OverridingInvoke<ReflSample, string>("Greet", null, "bob", "?"));
            // The exception raised inside the called method reaches the caller as its own type.
            Assert.Throws<InvalidOperationException>(() => MacroReflection.OverridingInvoke("Fail", sample));
            // An unknown method name logs an error and throws ArgumentException.
            string log = Capture(() => Assert.Throws<ArgumentException>(() => MacroReflection.OverridingInvoke("Missing", sample)));
            Assert.Contains("[Error]", log);

            Assert.True(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Greet", out string greeting, null, "ann"));
            Assert.Equal("hi ann!", greeting);
            // A missing required argument, a null for an int and a surplus argument are refused
            // before the call.
            Assert.False(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Twice", out int r, sample));
            Assert.False(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Twice", out r, sample, new object[] { null }));
            Assert.False(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Twice", out r, sample, 1, 2));
            // A string that cannot become an int and a misspelt name also fail, and the out value
            // stays 0.
            Assert.False(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Twice", out r, sample, "x"));
            Assert.False(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Twyce", out r, sample, 1));
            Assert.Equal(0, r);
            // A convertible value is passed converted; a void method takes its argument.
            Assert.True(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Twice", out r, sample, 5L));
            Assert.Equal(10, r);
            // The void Add(int) overload runs, and the object out value is ignored.
            Assert.True(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Add", out object _, sample, 2));
            Assert.Equal(2, sample.calls);
            // Arguments pick the overload that takes them; none picks the parameterless one.
            MacroReflection.OverridingInvoke("Add", sample, 3);
            MacroReflection.OverridingInvoke("Add", sample);
            // Add(3) plus 100 from the parameterless Add take calls from 2 to 105.
            Assert.Equal(105, sample.calls);
            // A null or a value to convert still reaches the overload that takes an argument.
            Assert.Equal("null", MacroReflection.OverridingInvoke<ReflSample, string>("Say", sample, new object[] { null }));
            Assert.True(MacroReflection.OverridingSafeInvoke(typeof(ReflSample), "Add", out object _, sample, 4L));
            // The long 4 is converted for Add(int), raising calls from 105 to 109.
            Assert.Equal(109, sample.calls);

            // The delegate binds to sample's private Twice from its parameter and return types, so
            // 4 gives 8.
            var twice = typeof(ReflSample).ConvertToDelegate<Func<int, int>>(sample, "Twice", typeof(int), typeof(int));
            Assert.Equal(8, twice(4));
            // A parameter type that does not match, or a name that does not exist, throws
            // MemberAccessException.
            Assert.Throws<MemberAccessException>(() => typeof(ReflSample).ConvertToDelegate<Func<int, int>>(sample, "Twice", typeof(long), typeof(int)));
            Assert.Throws<MemberAccessException>(() => typeof(ReflSample).ConvertToDelegate<Func<int>>(sample, "Nothing"));
        }

        [Fact]
        public void SoftInterfacesPreferFieldsAndSkipMissingOrMistypedMembers()
        {
            var a = new ReflSample { health = 1 };
            var b = new ReflSample { health = 2 };

            // There is no field called Level, so the property is read.
            Assert.True(a.GetSoftInterface("Level", out object level));
            Assert.Equal(3, level);
            Assert.False(a.GetSoftInterface("nothing", out object _));
            // A null object fails both the read and the write, and reading the int health as a
            // string fails too.
            Assert.False(((object)null).GetSoftInterface("health", out object _));
            Assert.False(((object)null).SetSoftInterface("health", 5));
            Assert.False(a.GetSoftInterface("health", out string _));

            // A member that cannot be read as an int, such as the string label, gives the default
            // 0 in its slot.
            Assert.Equal(new[] { 1, 0, 3 }, a.GetSoftInterface<int>(new[] { "health", "label", "Level" }));
            // Names and values are paired by position, so calls, which has no value, is left
            // unchanged.
            a.SetSoftInterface<int>(new[] { "health", "Level", "calls" }, new object[] { 5, 6 });
            Assert.Equal((5, 6, 0), (a.health, a.Level, a.calls));

            var mixed = new object[] { a, "text", b };
            // Objects without the member, such as the string, are skipped and leave no slot.
            Assert.Equal(new object[] { 5, 2 }, mixed.GetSoftInterface("health"));
            // The single value is written to the same member of every object.
            new[] { a, b }.SetSoftInterface(11, "health");
            Assert.Equal((11, 11), (a.health, b.health));
        }

        [Fact]
        public void InstancesDefaultsConversionsAndSnapshotsFollowTheirRules()
        {
            // An unknown type name ends in NullReferenceException, and a type without a
            // parameterless constructor throws MissingMethodException.
            Assert.Throws<NullReferenceException>(() => MacroReflection.OverridingInstance("No.Such.Type"));
            Assert.Throws<MissingMethodException>(() => MacroReflection.OverridingInstance(typeof(ReflTagAttribute)));

            // Value types give their zero, while nullable and reference types give null.
            Assert.Equal(0, MacroReflection.GetDefaultValue(typeof(int)));
            Assert.Null(MacroReflection.GetDefaultValue(typeof(int?)));
            Assert.Null(MacroReflection.GetDefaultValue(typeof(string)));
            Assert.Equal(0L, MacroReflection.GetDefaultExpressionValue(typeof(long)));
            var holder = new ReflHolder();
            // The string and array fields are cleared to null, the abstract-typed field stays
            // null, and the concrete class field gets a new instance.
            Capture(() => MacroReflection.GetDefaultBNNTarget(holder));
            Assert.Equal((null, null, null), (holder.name, holder.list, holder.shape));
            Assert.NotNull(holder.target);

            // A null source fails without a logged error, whereas an unparsable string fails and
            // logs one.
            Assert.False(MacroReflection.OverridingConvert<int>(null, out _));
            string log = Capture(() => Assert.False(MacroReflection.OverridingConvert("abc", out int _)));
            Assert.Contains("[Error]", log);
            // 3.7 is rounded to 4, not truncated.
            Assert.True(MacroReflection.OverridingConvert(3.7, out int rounded));
            Assert.Equal(4, rounded);

            Assert.Throws<Exception>(() => MacroReflection.ConvertUsingReflection<ReflMismatch>(new ReflSource()));

            var source = new ReflSample { health = 4 };
            var target = new ReflSample { health = 9, speed = 8 };
            target.SetSoftInterface("label", "mine");
            // The snapshot leaves out speed and replaces label's value with the int 5.
            var snapshot = MacroReflection.GetFieldsAnonymousSnapshoot(source)
                .Where(p => p.Key != "speed")
                .Select(p => p.Key == "label" ? new KeyValuePair<string, object>("label", 5) : p)
                .ToList();
            // health is copied, speed keeps 8 because it is absent, and label rejects the int and
            // keeps "mine"; the log holds two warning lines.
            log = Capture(() => MacroReflection.SetFieldsFromAnonymousSnapshoot(target, snapshot));
            Assert.Equal((4, 8f), (target.health, target.speed));
            Assert.True(target.GetSoftInterface("label", out string label));
            Assert.Equal("mine", label);
            Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("[Warning]")));

            var props = MacroReflection.GetPropertiesAnonymousSnapshoot(source).ToList();
            // Level is listed before Computed, and Computed is evaluated from health 4 as 40.
            Assert.Equal(new[] { "Level=3", "Computed=40" }, props.Select(p => $"{p.Key}={p.Value}"));
            // The get-only Computed is left out.
            target.Level = 1;
            MacroReflection.SetPropertiesFromAnonymousSnapshoot(target, props);
            // Level goes back from 1 to the snapshot's 3.
            Assert.Equal(3, target.Level);
        }

        [Fact]
        public void TypeChecksCombineEachFlagWithTheChosenOperator()
        {
            // With AND every flag must hold, and with OR one is enough; a struct is a sealed value
            // type but not a class.
            var and = Runtime.Type.Enum.BooleanOperators.AND;
            var or = Runtime.Type.Enum.BooleanOperators.OR;
            Assert.True(typeof(ReflPoint).CheckTypeIs(TypeCast.IsValueType | TypeCast.IsSealed, and));
            Assert.False(typeof(ReflPoint).CheckTypeIs(TypeCast.IsValueType | TypeCast.IsClass, and));
            Assert.True(typeof(ReflPoint).CheckTypeIs(TypeCast.IsValueType | TypeCast.IsClass, or));
            // A type made with MakeByRefType passes the IsByRef check.
            Assert.True(typeof(int).MakeByRefType().CheckTypeIs(TypeCast.IsByRef));
        }
    }
}
