/*
 * Exercises PremadeLinkedNode through a small subclass whose Authenticate runs a supplied rule.
 * Nodes join a single chain kept in ascending order of their limit. Check accepts an argument
 * array only when both the declared count and the number of non-null arguments reach the node's
 * limit. Matching walks the chain from its head and succeeds at the first node where both Check
 * and Authenticate pass. AddNode refuses null, a mismatched array count and a node already in a
 * chain, and RemoveNode joins a node's neighbours.
 */
using System;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using Xunit;

#pragma warning disable CS0612

namespace DranoBex.Runtime.Tests
{
    public class GeometryLinkedNodeTests
    {
        class ArgCheck : PremadeLinkedNode
        {
            public readonly string name;
            readonly Func<object[], bool> rule;
            public ArgCheck(string name, int count, int limit, Func<object[], bool> rule = null)
            {
                this.name = name;
                // A missing rule lets every argument array through, so only Check decides.
                this.rule = rule ?? (p => true);
                // Init records the argument count and the limit that AddNode orders nodes by.
                Init(count, limit);
            }
            protected override bool Authenticate(object[] param) => rule(param);
        }

        /// <summary>
        /// ToFullList returns the whole chain in order from whichever node it is called on, so the
        /// names read from head to tail.
        /// </summary>
        static string Names(PremadeLinkedNode node) => string.Join(",", node.ToFullList().Select(n => ((ArgCheck)n).name));

        [Fact]
        public void ChainOrdersByLimitAndMatchesTheFirstNodeThatPasses()
        {
            Func<object[], bool> ok = p => "ok".Equals(p[0]);
            var two = new ArgCheck("two", 3, 2, ok);
            var three = new ArgCheck("three", 3, 3, ok);
            var one = new ArgCheck("one", 3, 1, ok);
            var zero = new ArgCheck("zero", 3, 0, ok);
            two.AddNode(three);
            two.AddNode(one);
            // Adding to two still places one ahead of it, because order follows the limit, not the
            // node AddNode was called on.
            Assert.Equal("one,two,three", Names(two));
            three.AddNode(zero);
            three.AddNode(new ArgCheck("two'", 3, 2, ok));
            // The second node with limit 2 lands after the existing one.
            Assert.Equal("zero,one,two,two',three", Names(one));
            // ToList starts at the node it is called on and runs to the tail.
            Assert.Equal(new[] { "two", "two'", "three" }, two.ToList().Select(n => ((ArgCheck)n).name));

            // Every node's check passes these; a failing rule tries them all, a passing one stops at the head.
            Assert.False(two.Matching(3, "no", "b", "c"));
            // With the rule failing everywhere, Matching runs Check on each node down to the tail,
            // so the last node holds these arguments.
            Assert.Equal(new object[] { "no", "b", "c" }, three.formalParameter);
            Assert.True(two.Matching(3, "ok", "b", "c"));
            Assert.Equal(new object[] { "ok", "b", "c" }, zero.formalParameter);
            // Three still holds the earlier arguments, which shows this passing call never reached
            // it.
            Assert.Equal(new object[] { "no", "b", "c" }, three.formalParameter);
            // With checkCount 1 only zero and one pass their checks, and one non-null argument is enough for them.
            Assert.True(two.Matching(1, "ok", null, null));
            // A lone node whose limit exceeds the check count fails whatever the arguments are.
            Assert.False(new ArgCheck("high", 3, 2, ok).Matching(1, "ok", "b", "c"));

            // Each node passes by its own rule: "shut" refuses everything, "open" after it lets this through.
            var shut = new ArgCheck("shut", 1, 0, p => false);
            shut.AddNode(new ArgCheck("open", 1, 1));
            // Matching carries on past a node whose rule refuses.
            Assert.True(shut.Matching(1, "x"));
        }

        [Fact]
        public void CheckNeedsTheLimitInCountAndInNonNullArguments()
        {
            var node = new ArgCheck("n", 3, 2);
            // The declared count 1 is below the limit 2.
            Assert.False(node.Check(1, "a", "b"));
            // Only one argument is non-null, which is fewer than the limit.
            Assert.False(node.Check(2, "a", null, null));
            // A failed check leaves formalParameter untouched.
            Assert.Null(node.formalParameter);
            Assert.True(node.Check(2, "a", null, "c"));
            Assert.Equal(new object[] { "a", null, "c" }, node.formalParameter);
            // A null array is dereferenced rather than rejected.
            Assert.Throws<NullReferenceException>(() => node.Check(2, (object[])null));

            var loose = new ArgCheck("loose", -4, -1);
            // A negative count and limit are stored as 0, so a check with no arguments passes.
            Assert.Equal(0, loose.ArrayCount);
            Assert.Equal(0, loose.LimitMark);
            Assert.True(loose.Check(0));
        }

        [Fact]
        public void AddRefusesBadNodesAndRemoveStitchesTheNeighbours()
        {
            var a = new ArgCheck("a", 2, 1);
            var b = new ArgCheck("b", 2, 2);
            var c = new ArgCheck("c", 2, 3);
            a.AddNode(b);
            b.AddNode(c);
            Assert.Throws<ArgumentNullException>(() => a.AddNode(null));
            // A node expecting 3 arguments cannot join a chain of 2-argument nodes.
            Assert.Throws<ArgumentOutOfRangeException>(() => a.AddNode(new ArgCheck("x", 3, 1)));
            // b already belongs to a's chain, so attaching it to another node throws the base
            // Exception type.
            Assert.Throws<Exception>(() => new ArgCheck("y", 2, 1).AddNode(b));

            b.RemoveNode();
            Assert.Equal("a,c", Names(a));
            // RemoveNode leaves the removed node's own next link in place.
            Assert.Same(c, b.next);
        }
    }
}
