/*
 * Turns positions, transforms and boxes into the Bounds values that Octree<T> expects from its
 * getBoundsFunc, and builds filled trees from collections. The Vector3 list overload fits a root
 * box around the points with CalculateBounds, then inserts each point as a zero-size box.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// 八叉树扩展方法
    /// </summary>
    public static class OctreeExtensions
    {
        /// <summary>
        /// 将世界位置转换为八叉树坐标边界包
        /// </summary>
        public static Bounds ToOctreeBounds(this Vector3 vector)
        {
            // A zero-size box at the position, so only the point itself counts for overlap and
            // distance.
            return new Bounds(vector, Vector3.zero);
        }
        
        /// <summary>
        /// 将Transform转换为八叉树坐标边界包
        /// </summary>
        public static Bounds ToOctreeBounds(this Transform transform)
        {
            // Only the world position is used; the transform's scale and rotation play no part.
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>
        /// 将UiBlock等转换为八叉树坐标边界包
        /// </summary>
        public static Bounds ToOctreeBounds(this Bounds bounds)
        {
            return bounds;
        }
        
        /// <summary>
        /// 从集合创建八叉树
        /// </summary>
        public static Octree<T> CreateOctree<T>(this IEnumerable<T> collection, Bounds boundary, Func<T, Bounds> getBoundsFunc)
        {
            // Uses the tree's default limits of 8 items per node and depth 6; items whose centers
            // fall outside boundary still end up in the root's own set.
            var octree = new Octree<T>(boundary, getBoundsFunc);
            
            foreach (var item in collection)
            {
                octree.Insert(item);
            }
            
            return octree;
        }
        
        /// <summary>
        /// 从点集创建八叉树
        /// </summary>
        public static Octree<Vector3> CreateOctree(this List<Vector3> points, int maxObjectsPerNode = 8, int maxDepth = 6)
        {
            // Returns null instead of a tree when there is nothing to fit a box around.
            if (points == null || points.Count == 0)
                return null;
                
            var octree = new Octree<Vector3>(
                 CalculateBounds(points),  // 边界
                 pos => pos.ToOctreeBounds(),  // 获取每个点的坐标包
                 maxObjectsPerNode,
                 maxDepth
            );
            
            // 插入所有点
            foreach (var point in points)
            {
                octree.Insert(point);
            }
            
            return octree;
        }
        
        /// <summary>
        /// 计算包含所有点的边界盒
        /// </summary>
        private static Bounds CalculateBounds(List<Vector3> points)
        {
            // 计算点集的最小和最大边界
            if (points == null || points.Count == 0)
                return new Bounds(Vector3.zero, Vector3.one);
                
            // Starting from the first point lets the min/max loop begin at index 1.
            Vector3 min = points[0];
            Vector3 max = points[0];
            
            // 遍历所有点找到最小和最大值
            for (int i = 1; i < points.Count; i++)
            {
                min = Vector3.Min(min, points[i]);
                max = Vector3.Max(max, points[i]);
            }
            
            // 计算中心点
            Vector3 center = (min + max) * 0.5f;
            
            // 计算大小，确保至少是正值
            Vector3 size = max - min;
            // Each axis gets at least 0.1, so flat or single-point sets still get a box with
            // volume: points (0,0,0) and (4,0,2) give center (2,0,1) and size (4,0.1,2).
            size = Vector3.Max(size, Vector3.one * 0.1f);
            
            return new Bounds(center, size);
        }
    }
}
