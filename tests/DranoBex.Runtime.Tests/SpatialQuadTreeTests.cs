/*
 * Tests the generic QuadTree: area retrieval, nearest search with a distance limit, splitting by a
 * per-node limit and a maximum depth, and items that lie on or across split lines. Count reports
 * leaves, so it goes from 1 to 4 when the root splits. The last test checks how points, rects and
 * transforms are mapped to rects.
 */
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Type.SpatialAlgorithm;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class SpatialQuadTreeTests
    {
        [Fact]
        public void QuadTreeRetrievesByAreaAndFindsTheNearestWithinTheLimit()
        {
            // Four 5×5 squares near the corners and a 10×10 square in the middle, all inside the
            // 100×100 area.
            var rects = new Dictionary<string, Rect>
            {
                ["a"] = new Rect(10, 10, 5, 5), ["b"] = new Rect(60, 10, 5, 5), ["c"] = new Rect(10, 60, 5, 5),
                ["d"] = new Rect(60, 60, 5, 5), ["e"] = new Rect(45, 45, 10, 10),
            };
            // The selector looks each key up in the dictionary, so a rect added to the dictionary
            // later is seen on insert.
            var tree = rects.Keys.CreateQuadTree(new Rect(0, 0, 100, 100), k => rects[k]);
            // Five items stay within the limit, so the tree is a single leaf.
            Assert.Equal(1, tree.Count);

            // The sixth item passes the limit of five and splits the root into four leaves.
            rects["f"] = new Rect(80, 80, 5, 5);
            Assert.True(tree.Insert("f"));
            Assert.Equal(4, tree.Count);
            // Called only to show that drawing the split grid runs without error.
            tree.DrawGrid();

            // Only "a" overlaps the query square from 0 to 30.
            Assert.Equal(new[] { "a" }, tree.Retrieve(new Rect(0, 0, 30, 30)));
            // "e" spans all four quadrants and still comes back once.
            Assert.Equal(new[] { "e" }, tree.Retrieve(new Rect(40, 40, 20, 20)));
            Assert.Equal(rects.Keys.OrderBy(k => k), tree.Retrieve(new Rect(0, 0, 100, 100)).OrderBy(k => k));

            // From (90,90) "f" lies 5 away on each axis, about 7.07 in all.
            Assert.Equal("f", tree.FindNearest(new Vector2(90, 90)));
            // A limit of 5 is below the 7.07 distance to "f", so no item is found.
            Assert.Null(tree.FindNearest(new Vector2(90, 90), 5f));
        }

        [Fact]
        public void PointsOnASplitLineStayInTheTree()
        {
            // The third argument of 1 lets a node split as soon as it holds a second item.
            var tree = new QuadTree<Vector2>(new Rect(0, 0, 100, 100), p => p.ToQuadTreeRect(), 1);
            // (50,50) sits on both split lines when the second point splits the root; (50,10) comes after.
            Assert.True(tree.Insert(new Vector2(50, 50)));
            Assert.True(tree.Insert(new Vector2(20, 20)));
            Assert.True(tree.Insert(new Vector2(50, 10)));
            // A point outside the root area is rejected with false.
            Assert.False(tree.Insert(new Vector2(150, 50)));

            Assert.Equal(3, tree.Retrieve(new Rect(0, 0, 100, 100)).Count);
            // Only the point on the split lines lies in the square from 40 to 60.
            Assert.Equal(new[] { new Vector2(50, 50) }, tree.Retrieve(new Rect(40, 40, 20, 20)));
            Assert.Equal(new Vector2(50, 10), tree.FindNearest(new Vector2(52, 12)));
        }

        [Fact]
        public void FlatRectsOnOrAcrossASplitLineStayInTheTree()
        {
            var tree = new QuadTree<Rect>(new Rect(0, 0, 100, 100), r => r, 1);
            // This rect has zero height and starts at x -10, outside the root, yet it is inserted.
            var across = new Rect(-10, 25, 30, 0);
            var onLine = new Rect(40, 50, 20, 0);
            Assert.True(tree.Insert(across));
            Assert.True(tree.Insert(onLine));
            // This one splits the quadrant holding "across" along y 25, the line it lies on.
            Assert.True(tree.Insert(new Rect(10, 10, 1, 1)));

            Assert.Contains(across, tree.Retrieve(new Rect(0, 0, 100, 100)));
            // The query touches only the right half of the flat rect and still finds it.
            Assert.Equal(new[] { onLine }, tree.Retrieve(new Rect(55, 45, 10, 10)));
        }

        [Fact]
        public void LeavesAtMaxDepthKeepItemsPastTheLimit()
        {
            // Limit 1 with depth 1: the root splits once and cannot split further.
            var tree = new QuadTree<Vector2>(new Rect(0, 0, 100, 100), p => p.ToQuadTreeRect(), 1, 1);
            foreach (var p in new[] { new Vector2(10, 10), new Vector2(20, 20), new Vector2(30, 30) })
                Assert.True(tree.Insert(p));
            // All three points lie in the lower-left quadrant, which keeps them past the limit.
            Assert.Equal(4, tree.Count);
            Assert.Equal(3, tree.Retrieve(new Rect(0, 0, 50, 50)).Count);
        }

        [Fact]
        public void ToQuadTreeRectTakesPointsRectsAndTransforms()
        {
            EngineHost.Boot();
            var t = new GameObject("t").transform;
            t.position = new Vector3(7, 8, 9);
            var ui = (RectTransform)new GameObject("ui", typeof(RectTransform)).transform;
            ui.pivot = Vector2.zero;
            ui.sizeDelta = new Vector2(40, 20);

            // A Vector2 or Vector3 becomes a zero-size rect at its x and y; z is dropped.
            Assert.Equal(new Rect(3, 4, 0, 0), new Vector2(3, 4).ToQuadTreeRect());
            Assert.Equal(new Rect(3, 4, 0, 0), new Vector3(3, 4, 9).ToQuadTreeRect());
            Assert.Equal(new Rect(1, 2, 3, 4), new Rect(1, 2, 3, 4).ToQuadTreeRect());
            // With the pivot at zero, the 40×20 RectTransform gives a rect starting at the origin.
            Assert.Equal(new Rect(0, 0, 40, 20), ui.ToQuadTreeRect());
            // A plain transform gives a zero-size rect at its x and y position.
            Assert.Equal(new Rect(7, 8, 0, 0), t.ToQuadTreeRect());
        }
    }
}
