/*
 * Tests the Vector3 octree: building from points, inserting by bounds overlap, nearest-point
 * search with an optional distance limit, and the bounds helpers. The profiler tests check the
 * measured stats and the exact text of the report. Several tests build GameObjects, so they call
 * EngineHost.Boot first.
 */
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Type.SpatialAlgorithm;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class SpatialOctreeTests
    {
        /// <summary>
        /// Centre of the cube from 0 to 2 on every axis.
        /// </summary>
        static readonly Vector3 Center = new Vector3(1, 1, 1);

        // The eight corners of the cube from 0 to 2, then its centre: the ninth item splits the root.
        static List<Vector3> CubeCornersAndCenter()
        {
            var points = new List<Vector3>();
            foreach (var x in new[] { 0f, 2f })
                foreach (var y in new[] { 0f, 2f })
                    foreach (var z in new[] { 0f, 2f })
                        points.Add(new Vector3(x, y, z));
            points.Add(Center);
            return points;
        }

        [Fact]
        public void CreateOctreeFromPointsFindsTheNearestWithinTheLimit()
        {
            // Four points in the z = 0 plane, so the fitted bounds are flat on z.
            var points = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 10, 0), new Vector3(4, 4, 0) };
            var octree = points.CreateOctree();

            // The bounds span the points from 0 to 10 on x and y; the flat z extent comes out as
            // 0.1 rather than 0.
            Assert.Equal(new Bounds(new Vector3(5, 5, 0), new Vector3(10, 10, 0.1f)), octree.root.boundary);
            Assert.Equal(4, octree.TotalInsertedCount);
            // With no limit given, the nearest of all points is returned and found is set.
            Assert.Equal(new Vector3(10, 0, 0), octree.FindNearest(new Vector3(9, 1, 0), out bool found));
            Assert.True(found);
            // (4,4,0) is 1 away, inside the limit of 2.
            Assert.Equal(new Vector3(4, 4, 0), octree.FindNearest(new Vector3(4, 5, 0), out found, 2f));
            Assert.True(found);
            // The nearest point lies sqrt(2) away, beyond a limit of 1.
            Assert.Equal(Vector3.zero, octree.FindNearest(new Vector3(9, 1, 0), out found, 1f));
            Assert.False(found);

            // An empty or null point list yields no octree rather than an empty one.
            Assert.Null(new List<Vector3>().CreateOctree());
            Assert.Null(((List<Vector3>)null).CreateOctree());
        }

        [Fact]
        public void InsertSplitsByBoxOverlapAndSendsOutsideItemsToTheRoot()
        {
            // The explicit bounds enclose the cube exactly, and each point maps to a zero-size
            // box.
            var octree = CubeCornersAndCenter().CreateOctree(new Bounds(Center, new Vector3(2, 2, 2)), p => p.ToOctreeBounds());
            Assert.Equal(8, octree.root.children.Length);
            // A split moves the root's items into the children and leaves root.objects null.
            Assert.Null(octree.root.objects);
            // Each corner touches one child; the centre touches all eight.
            Assert.All(octree.root.children, c => Assert.Equal(2, c.objects.Count));
            Assert.All(octree.root.children, c => Assert.Contains(Center, c.objects));

            var far = new Vector3(30, 0, 0);
            // A point outside the root bounds is still accepted and kept on the root itself.
            Assert.True(octree.Insert(far));
            Assert.Equal(new[] { far }, octree.root.objects);
            // The centre sits in eight children but counts once: 9 cube points plus the far one.
            Assert.Equal(10, octree.GetTotalInsertedCount());
            Assert.Equal(far, octree.FindNearest(new Vector3(25, 0, 0), out bool found));
            Assert.True(found);

            var transforms = new Octree<Transform>(new Bounds(Vector3.zero, Vector3.one), t => t.ToOctreeBounds());
            // A null item is rejected with false and leaves the count at 0.
            Assert.False(transforms.Insert(null));
            Assert.Equal(0, transforms.TotalInsertedCount);
            // On an empty tree FindNearest returns the default value, here null, and clears found.
            Assert.Null(transforms.FindNearest(Vector3.zero, out found));
            Assert.False(found);

            // At maxDepth a node keeps items past the per-node limit.
            var shallow = new Octree<Vector3>(new Bounds(Vector3.zero, new Vector3(8, 8, 8)), p => p.ToOctreeBounds(), 1, 1);
            foreach (var p in new[] { new Vector3(1, 1, 1), new Vector3(2, 2, 2), new Vector3(3, 3, 3) }) shallow.Insert(p);
            // All three points fall in the same positive octant, so only one child holds items.
            var child = shallow.root.children.Single(c => c.objects != null && c.objects.Count > 0);
            Assert.Equal(3, child.objects.Count);
            Assert.Null(child.children);
        }

        [Fact]
        public void ToOctreeBoundsGivesAPointBoxOrTheBoundsItself()
        {
            // Boots the engine host so GameObjects and transforms can be created.
            EngineHost.Boot();
            var t = new GameObject("t").transform;
            t.position = new Vector3(1, 2, 3);
            var box = new Bounds(new Vector3(4, 5, 6), new Vector3(1, 2, 3));

            // A point becomes a zero-size box at that point.
            Assert.Equal(new Bounds(new Vector3(7, 8, 9), Vector3.zero), new Vector3(7, 8, 9).ToOctreeBounds());
            // A transform becomes a zero-size box at its position.
            Assert.Equal(new Bounds(new Vector3(1, 2, 3), Vector3.zero), t.ToOctreeBounds());
            Assert.Equal(box, box.ToOctreeBounds());
        }

        [Fact]
        public void ProfileOctreeMeasuresTheTreeAndFormatsTheReport()
        {
            var points = CubeCornersAndCenter();
            // Nine points make the root split into eight children, giving depth 1 and nine nodes.
            var stats = OctreeProfiler.ProfileOctree(points.CreateOctree(), points, 10);

            Assert.Equal(9, stats.totalObjects);
            Assert.Equal(1, stats.treeDepth);
            Assert.Equal(9, stats.nodeCount);
            // 9 nodes at 1 KB plus 9 references of 8 bytes.
            Assert.Equal(9f + 72f / 1024f, stats.memoryUsageKB);
            Assert.True(stats.linearSearchTime >= 0 && stats.octreeSearchTime >= 0);

            var lines = OctreeProfiler.FormatPerformanceReport(stats).Split('\n');
            // 9 + 72/1024 = 9.0703 KB, printed with two decimals as 9.07.
            Assert.Equal(new[] { "性能分析报告:", "对象总数: 9", "树深度: 1", "节点数: 9", "内存使用: 9.07 KB" }, lines.Take(5));
            Assert.Equal($"线性搜索时间: {stats.linearSearchTime} ms", lines[5]);
            // A header line plus seven stat lines, with no trailing newline.
            Assert.Equal(8, lines.Length);
        }

        [Fact]
        public void ReportDividesTheTimesAndProfileHandlesNothingToMeasure()
        {
            var stats = new OctreeProfiler.PerformanceStats { totalObjects = 100, treeDepth = 2, nodeCount = 17, memoryUsageKB = 17.78125f, linearSearchTime = 30, octreeSearchTime = 12 };
            // 17.78125 prints as 17.78, and the speed-up is 30 / 12 = 2.50.
            Assert.Equal("性能分析报告:\n对象总数: 100\n树深度: 2\n节点数: 17\n内存使用: 17.78 KB\n线性搜索时间: 30 ms\n八叉树搜索时间: 12 ms\n性能提升: 2.50x",
                OctreeProfiler.FormatPerformanceReport(stats));
            stats.octreeSearchTime = 0;
            // A zero octree time gives a speed-up of 0.00x instead of a division by zero.
            Assert.EndsWith("性能提升: 0.00x", OctreeProfiler.FormatPerformanceReport(stats));
            Assert.Equal("无性能数据", OctreeProfiler.FormatPerformanceReport(null));

            // The stats count the given list, so an empty list gives all zeros even though the
            // octree holds a point.
            var empty = OctreeProfiler.ProfileOctree(new List<Vector3> { Vector3.one }.CreateOctree(), new List<Vector3>());
            Assert.Equal(0, empty.totalObjects + empty.nodeCount + empty.treeDepth);
            Assert.Equal(0f, empty.memoryUsageKB);
            // A null octree also gives zero stats.
            Assert.Equal(0, OctreeProfiler.ProfileOctree<Vector3>(null, new List<Vector3> { Vector3.one }).totalObjects);
        }

        [Fact]
        public void ProfileOctreeTakesPositionsOfSceneObjectsAndBounds()
        {
            EngineHost.Boot();
            var area = new Bounds(Vector3.zero, new Vector3(10, 10, 10));
            var objects = new List<GameObject>();
            for (int i = 0; i < 3; i++)
            {
                objects.Add(new GameObject("o" + i));
                objects[i].transform.position = new Vector3(i, 0, 0);
            }
            var transforms = objects.Select(o => o.transform).ToList();
            var components = objects.Select(o => o.AddComponent<BenchMarker>()).ToList();
            var boxes = transforms.Select(t => new Bounds(t.position, Vector3.one)).ToList();

            // The same three positions are profiled as GameObjects, transforms, components and
            // unit boxes, each with its own bounds selector.
            var stats = new[]
            {
                OctreeProfiler.ProfileOctree(objects.CreateOctree(area, o => o.transform.ToOctreeBounds()), objects, 5),
                OctreeProfiler.ProfileOctree(transforms.CreateOctree(area, t => t.ToOctreeBounds()), transforms, 5),
                OctreeProfiler.ProfileOctree(components.CreateOctree(area, c => c.transform.ToOctreeBounds()), components, 5),
                OctreeProfiler.ProfileOctree(boxes.CreateOctree(area, b => b.ToOctreeBounds()), boxes, 5),
            };
            // Three items stay in the unsplit root: one node at depth 0, 1 KB plus 24 bytes.
            Assert.All(stats, s =>
            {
                Assert.Equal(3, s.totalObjects);
                Assert.Equal((0, 1), (s.treeDepth, s.nodeCount));
                Assert.Equal(1f + 24f / 1024f, s.memoryUsageKB);
            });
        }
    }
}
