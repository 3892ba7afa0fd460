/*
 * Measures an Octree<T> against a brute-force scan over the same list and reports the results as
 * text. ProfileOctree walks the tree from its root to count nodes and find the deepest level, then
 * derives a rough memory figure from those counts. It then times a batch of linear nearest
 * searches and a batch of Octree.FindNearest calls, on points drawn from the list with a seeded
 * random generator. FormatPerformanceReport turns the resulting PerformanceStats into a multi-line
 * report that includes the speed ratio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// 八叉树性能分析器 - 用于测试不同深度和参数下的性能表现
    /// </summary>
    public static partial class OctreeProfiler
    {
        /// <summary>
        /// 性能统计数据类
        /// </summary>
        [Serializable]
        public class PerformanceStats
        {
            public long linearSearchTime;       // 线性搜索时间(ms)
            public long octreeSearchTime;      // 八叉树搜索时间(ms)
            public int totalObjects;           // 总对象数
            public int treeDepth;              // 树深度
            public int nodeCount;              // 节点总数
            public float memoryUsageKB;        // 内存使用估算(KB)
        }

        /// <summary>
        /// 计算并返回八叉树的性能统计
        /// </summary>
        public static PerformanceStats ProfileOctree<T>(Octree<T> octree, List<T> points, int testQueries = 100)
        {
            // Null or empty input yields a stats object whose numbers are all zero.
            if (octree == null || points == null || points.Count == 0)
                return new PerformanceStats();

            PerformanceStats stats = new PerformanceStats();
            // The object count comes from the list passed in, not from the tree's
            // TotalInsertedCount.
            stats.totalObjects = points.Count;

            // 分析树结构
            AnalyzeTreeStructure(octree, out stats.treeDepth, out stats.nodeCount);

            // 估算内存使用: 每个节点约1KB，加上对象引用
            // 假设每个对象引用占用8字节(64位系统下指针大小)
            stats.memoryUsageKB = EstimateMemoryUsage(stats.nodeCount, points.Count);

            // 随机选择一些点进行搜索测试
            System.Random rand = new System.Random(42);  // 使用固定种子确保结果可重现
            
            // 线性搜索性能测试
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            // Both timing loops draw from the same generator one after the other, so the octree
            // loop queries the next numbers in the sequence, not the same points as the linear
            // loop.
            sw.Start();
            for (int i = 0; i < testQueries; i++)
            {
                T testPoint = points[rand.Next(points.Count)];
                LinearSearch(points, testPoint);
            }
            sw.Stop();
            // ElapsedMilliseconds is truncated to whole milliseconds, so a fast batch can read 0.
            stats.linearSearchTime = sw.ElapsedMilliseconds;
            
            // 八叉树搜索性能测试
            sw.Restart();
            for (int i = 0; i < testQueries; i++)
            {
                T testPoint = points[rand.Next(points.Count)];
                // 获取点位置并进行搜索
                bool found;
                // The found flag is ignored; only the time taken matters here.
                octree.FindNearest(GetPosition(testPoint), out found);
            }
            sw.Stop();
            stats.octreeSearchTime = sw.ElapsedMilliseconds;

            return stats;
        }

        /// <summary>
        /// 分析树结构，确定最大深度和节点总数
        /// </summary>
        private static void AnalyzeTreeStructure<T>(Octree<T> octree, out int maxDepth, out int nodeCount)
        {
            // Both outputs start at 0, which is what the caller gets for a null tree or a null
            // root.
            maxDepth = 0;
            nodeCount = 0;
            
            if (octree == null) return;
            
            // 获取根节点
            var root = octree.root;
            if (root == null) return;
            
            AnalyzeNodeRecursive(root, 0, ref maxDepth, ref nodeCount);
        }

        /// <summary>
        /// 递归分析节点
        /// </summary>
        private static void AnalyzeNodeRecursive<T>(Octree<T>.Node node, int currentDepth, ref int maxDepth, ref int nodeCount)
        {
            if (node == null) return;
            
            nodeCount++;
            // Depth is counted from 0 at the root, so a tree that has split once reports depth 1
            // and nine nodes.
            maxDepth = Math.Max(maxDepth, currentDepth);
            
            if (node.children != null)
            {
                for (int i = 0; i < node.children.Length; i++)
                {
                    if (node.children[i] != null)
                    {
                        AnalyzeNodeRecursive(node.children[i], currentDepth + 1, ref maxDepth, ref nodeCount);
                    }
                }
            }
        }

        /// <summary>
        /// 估算内存使用
        /// </summary>
        private static float EstimateMemoryUsage(int nodeCount, int objectCount)
        {
            // 节点占用空间: 节点本身 + 边界框 + 子节点数组
            float nodeMemory = nodeCount * 1f; // 约1KB每节点
            
            // 对象引用约8字节 (64位系统)
            float objectReferences = objectCount * 8f / 1024.0f;
            
            // Counts 1 KB per node plus 8 bytes per object: 73 nodes and 1024 objects give 73 + 8
            // = 81 KB.
            return nodeMemory + objectReferences;
        }

        /// <summary>
        /// 简单线性搜索算法
        /// </summary>
        private static T LinearSearch<T>(List<T> points, T target)
        {
            Vector3 targetPos = GetPosition(target);
            T nearest = default;
            float minDistance = float.MaxValue;

            foreach (T point in points)
            {
                Vector3 pos = GetPosition(point);
                float distance = Vector3.Distance(targetPos, pos);
                
                // The strict test keeps the first of equally close points, so, since the target
                // comes from the list, the result is the first point at the target's position.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearest = point;
                }
            }
            
            return nearest;
        }

        /// <summary>
        /// 格式化性能报告为可读性好的字符串
        /// </summary>
        public static string FormatPerformanceReport(PerformanceStats stats)
        {
            if (stats == null) return "无性能数据";
            
            // The speed ratio is linear time divided by octree time, and falls back to 0 when the
            // octree time is 0: 50 ms against 10 ms prints 5.00x.
            return "性能分析报告:\n" +
                   $"对象总数: {stats.totalObjects}\n" +
                   $"树深度: {stats.treeDepth}\n" +
                   $"节点数: {stats.nodeCount}\n" +
                   $"内存使用: {stats.memoryUsageKB:F2} KB\n" +
                   $"线性搜索时间: {stats.linearSearchTime} ms\n" +
                   $"八叉树搜索时间: {stats.octreeSearchTime} ms\n" +
                   $"性能提升: {(stats.octreeSearchTime > 0 ? (float)stats.linearSearchTime / stats.octreeSearchTime : 0):F2}x";
        }

        private static Dictionary<string, PerformanceStats> statsCache = new Dictionary<string, PerformanceStats>();
    }
}
