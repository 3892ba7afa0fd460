/*
 * Exercises QuadTree over a 100 by 100 area, using items that report a fixed 5 by 5 rect. Insert
 * refuses rects outside the bounds, and once a node has split it places each item in the child
 * that holds its rect's minimum corner. Retrieve returns all the items of every child whose
 * quadrant the query area touches, rather than testing each item against the area.
 */
using System;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryQuadTreeTests
    {
        class Spot : ICanStoredByQuadTree
        {
            public readonly string name;
            readonly Rect rect;
            public Spot(string name, float x, float y) { this.name = name; rect = new Rect(x, y, 5, 5); }
            public Rect QuadTreeDiscernRectRange() => rect;
        }

        /// <summary>
        /// Sorting the names makes the comparison independent of the order Retrieve uses.
        /// </summary>
        static string Names(System.Collections.Generic.IEnumerable<Spot> spots) => string.Join(",", spots.Select(s => s.name).OrderBy(n => n));

        // In a 100x100 tree, "top" is the high-y half (y > 50), "bottom" the low-y half.
        static (QuadTree<Spot> tree, Spot[] spots) SplitTree()
        {
            var tree = new QuadTree<Spot>(new Rect(0, 0, 100, 100));
            var spots = new[]
            {
                new Spot("lt1", 10, 60), new Spot("lt2", 20, 70), new Spot("lb", 10, 10),
                new Spot("rt", 60, 60), new Spot("rb1", 60, 10), new Spot("rb2", 70, 20),
            };
            // Six items are enough to split the root, as the quadrant queries below show.
            foreach (var s in spots) Assert.True(tree.Insert(s));
            return (tree, spots);
        }

        [Fact]
        public void ItemsSplitIntoQuadrantsAndAreFoundByArea()
        {
            var (tree, _) = SplitTree();
            Assert.Equal("lb,lt1,lt2,rb1,rb2,rt", Names(tree.Retrieve(new Rect(0, 0, 100, 100))));
            Assert.Equal("lt1,lt2", Names(tree.Retrieve(new Rect(0, 50, 50, 50))));
            // rb2's rect, 70..75 by 20..25, lies outside this area, yet the whole bottom-right
            // quadrant is returned.
            Assert.Equal("rb1,rb2", Names(tree.Retrieve(new Rect(55, 5, 10, 10))));
            // The area touches only the two bottom quadrants, so nothing from the top half comes
            // back.
            Assert.Equal("lb,rb1,rb2", Names(tree.Retrieve(new Rect(0, 0, 100, 40))));
            Assert.True(tree.Insert(new Spot("lt3", 30, 80)));
            // An insert after the split goes straight to its quadrant.
            Assert.Equal("lt1,lt2,lt3", Names(tree.Retrieve(new Rect(0, 50, 50, 50))));
        }

        [Fact]
        public void ALeafReturnsAllItsItemsAndBadPlacesAreRefused()
        {
            var tree = new QuadTree<Spot>(new Rect(0, 0, 100, 100));
            tree.Insert(new Spot("a", 10, 10));
            tree.Insert(new Spot("b", 80, 80));
            // Two items do not split the root, and an unsplit node returns everything it holds for
            // any area it overlaps.
            Assert.Equal("a,b", Names(tree.Retrieve(new Rect(0, 0, 1, 1))));
            // A zero-size area returns nothing, even from that unsplit node.
            Assert.Empty(tree.Retrieve(new Rect(10, 10, 0, 0)));
            // A rect starting at x 100 reaches past the right edge and is refused.
            Assert.False(tree.Insert(new Spot("out", 100, 50)));

            // A rect across the centre lines goes to the child holding its minimum corner, after a split and during one.
            var (split, _) = SplitTree();
            Assert.True(split.Insert(new Spot("centre", 48, 48)));
            // The centre rect spans 48..53 on both axes, yet it is listed only with the
            // bottom-left quadrant.
            Assert.Equal("centre,lb", Names(split.Retrieve(new Rect(0, 0, 50, 50))));
            var crossed = new QuadTree<Spot>(new Rect(0, 0, 100, 100));
            foreach (var s in new[] { new Spot("centre", 48, 48), new Spot("a", 10, 10), new Spot("b", 60, 60), new Spot("c", 10, 60), new Spot("d", 60, 10), new Spot("e", 20, 20) })
                Assert.True(crossed.Insert(s));
            // Here the centre item was inserted before the root split, and it is still listed only
            // once.
            Assert.Equal("a,b,c,centre,d,e", Names(crossed.Retrieve(new Rect(0, 0, 100, 100))));
            // The redistribution at the split also sends it to the bottom-left child.
            Assert.Equal("a,centre,e", Names(crossed.Retrieve(new Rect(0, 0, 40, 40))));
        }
    }
}
