/*
 * Tests four small utilities. PremadeFunctionJumpWire picks an overload by the runtime types of
 * its arguments, and Empty hands out shared collections and default instances. HashSetTwins moves
 * items between its two sets, and RalneviaVisualManager reads and writes values along a member
 * path.
 */
using System;
using System.Collections.Generic;
using DranoBex.Runtime.Type;
using DranoBex.Runtime.Type.Base;
using DranoBex.Runtime.Type.PremadeFunction;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TbAsset : ScriptableObject
    {
        public int level = 3;
        public List<int> items = new List<int> { 1 };
    }
    public class TbBox
    {
        public List<int> items;
        public string name = "box";
        public int count = 5;
    }
    public class TbCalc
    {
        /// <summary>
        /// Both Sum overloads add bias, so each expected result is one above the plain sum.
        /// </summary>
        public int bias = 1;
        public int Sum(int a, string b) => a + b.Length + bias;
        public int Sum(int a, int b) => a + b + bias;
        public string Ping() => "pong";
        public static int Twice(int a) => a * 2;
        public int Twice(string s) => s.Length;
    }
    public class TbVisualInner { public int inner = 4; }
    public class TbVisualHolder
    {
        [RalneviaVisualFields("box.inner")] public TbVisualInner box = new TbVisualInner();
        [RalneviaVisualFields("speed")] internal float speed = 2;
        [RalneviaVisualFields("pos.y")] public Vector3 pos;
    }

    public class TypeBaseSmallTests
    {
        [Fact]
        public void JumpWireCallsTheOverloadMatchingTheArgumentTypes()
        {
            var sum = new PremadeFunctionJumpWire(new TbCalc(), "Sum");
            // Two ints select Sum(int,int): 2 + 3 + 1 gives 6. With a string the result is 2 +
            // length 2 + 1, which gives 5.
            Assert.True(sum.Call(out var result, 2, 3));
            Assert.Equal(6, result);
            Assert.Equal(5, sum.Call(2, "ab"));
            Assert.Equal(9, sum.Invoke(4, 4));
            // A double or a wrong argument count matches no overload, so Call returns false
            // instead of throwing.
            Assert.False(sum.Call(out result, 2.0, 3));
            Assert.False(sum.Call(out result, 2));
            Assert.Equal("pong", new PremadeFunctionJumpWire(new TbCalc(), "Ping").Call());

            // Built from a Type, the wire reaches the static Twice, where 4 * 2 gives 8. The
            // string overload, an instance method, is not matched.
            var twice = new PremadeFunctionJumpWire(typeof(TbCalc), "Twice");
            Assert.Equal(8, twice.Call(4));
            Assert.False(twice.Call(out result, "abc"));
            // An unknown method name throws ArgumentNullException when the wire is built.
            Assert.Throws<ArgumentNullException>(() => new PremadeFunctionJumpWire(new TbCalc(), "Missing"));
            var info = typeof(TbCalc).GetMethod("Ping");
            // The generic form accepts Ping with string, while the form given typeof(int) rejects
            // it.
            Assert.True(PremadeFunctionJumpWire.MatchMethodByParams<string>(info));
            Assert.False(PremadeFunctionJumpWire.MatchMethodByParams(info, typeof(int)));
        }

        [Fact]
        public void EmptyHandsOutSharedCollectionsAndDefaultValues()
        {
            Assert.Same(Empty<int>.List, Empty<int>.List);
            Assert.Equal(0, Empty<int>.Target);

            // For a ScriptableObject, Target is one shared instance whose int field reads 0 while
            // its list keeps the initial content.
            var asset = Empty<TbAsset>.Target;
            Assert.Same(asset, Empty<TbAsset>.Target);
            Assert.Equal(0, asset.level);
            Assert.Equal(new[] { 1 }, asset.items);

            List<TbBox> boxes = null;
            // DefaultList logs while it builds, hence the capture. Each element is a separate
            // object with fields reset, lists empty rather than null, and strings null.
            TestLog.Capture(() => boxes = Empty<TbBox>.DefaultList(2));
            Assert.Equal(2, boxes.Count);
            Assert.NotSame(boxes[0], boxes[1]);
            Assert.All(boxes, b => { Assert.Empty(b.items); Assert.Null(b.name); Assert.Equal(0, b.count); });
            // A second call with the same count returns the same list, and a count of 1 yields one
            // element.
            Assert.Same(boxes, Empty<TbBox>.DefaultList(2));
            TestLog.Capture(() => Assert.Single(Empty<TbBox>.DefaultList(1)));
            Assert.Equal(new[] { 0, 0, 0 }, Empty<int>.DefaultList(3));
            Assert.Equal(0, Empty<TbBox>.Target.count);
        }

        [Fact]
        public void TwinsMoveItemsBetweenTheirSets()
        {
            var twins = new HashSetTwins<string>();
            twins.AddToA("a");
            twins.AddToA("b");
            twins.MoveToB("a");
            // Moving an item that is not in A, like ghost, changes nothing, whereas MoveOrAddToB
            // adds a missing item.
            twins.MoveToB("ghost");
            Assert.Equal(new[] { "b" }, twins.AValues);
            Assert.Equal(new[] { "a" }, twins.BValues);
            twins.MoveOrAddToB("new");
            twins.MoveOrAddToB("b");
            Assert.Empty(twins.AValues);
            twins.MoveToA("a");
            // The sets are independent, so a can sit in both: A holds a and B holds new, b and a,
            // giving a TotalCount of 1 + 3.
            Assert.True(twins.AddToB("a"));
            Assert.Equal((1, 3, 4), (twins.CountA, twins.CountB, twins.TotalCount));
            Assert.True(twins.RemoveFormB("a"));
            // RemoveFormA returns false because b now sits only in B.
            Assert.False(twins.RemoveFormA("b"));
        }

        [Fact]
        public void VisualManagerScansMarkedFieldsAndFollowsMemberPaths()
        {
            var holder = new TbVisualHolder();
            var boxField = typeof(TbVisualHolder).GetField("box");
            // The path is followed member by member, box then inner, which reads 4.
            var path = new RalneviaVisualManager.VisualField(boxField, "box", new[] { "inner" });
            Assert.Equal(4, path.GetValue(holder));
            path.SetValue(holder, 9);
            Assert.Equal(9, holder.box.inner);
            // Setting y through pos goes into the Vector3 struct, and the change shows in
            // holder.pos.
            new RalneviaVisualManager.VisualField(typeof(TbVisualHolder).GetField("pos"), "pos", new[] { "y" }).SetValue(holder, 3f);
            Assert.Equal(3f, holder.pos.y);
            // A null path reads the field itself, here a non-public field obtained with NonPublic
            // flags.
            var speed = new RalneviaVisualManager.VisualField(typeof(TbVisualHolder).GetField("speed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic), "speed", null);
            Assert.Equal(2f, speed.GetValue(holder));
            // A path member that does not exist throws while the VisualField is being built.
            Assert.Throws<ArgumentException>(() => new RalneviaVisualManager.VisualField(boxField, "box", new[] { "missing" }));

            RalneviaVisualManager.Init();
            // After Init, adding this marked holder class again is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => RalneviaVisualManager.AddVisualClass(typeof(TbVisualHolder)));
        }
    }
}
