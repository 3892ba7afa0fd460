/*
 * Stores items in a cube-splitting octree, placing each by the box that the supplied getBoundsFunc
 * returns, and answers nearest-item queries by center distance. Octree.Insert first checks the
 * item's center against a slightly enlarged root box. It then hands the item to Node.Insert, which
 * puts it in every cell its box touches. A leaf splits into eight half-size children once it holds
 * more than maxObjectsPerNode items while its depth is below maxDepth. Items the tree cannot place
 * go into the root's own set, and every accepted item is also appended to allObjects, which
 * FindNearest scans before walking the tree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// 泛型八叉树 - 基于三维空间划分的高效数据结构，支持可视区域快速搜索和检测
    /// </summary>
    /// <typeparam name="T">存储对象类型</typeparam>
    public class Octree<T>
    {
        /// <summary>
        /// Each Node reads this through its octree reference at insert time, and a leaf splits when
        /// its count goes above it: with the default 8, the ninth item triggers the split.
        /// </summary>
        private readonly int maxObjectsPerNode;
        /// <summary>
        /// The root is depth 0 and only nodes whose depth is below this value split, so with the
        /// default 6 the deepest cells sit at depth 6.
        /// </summary>
        private readonly int maxDepth;
        public Node root;
        private Func<T, Bounds> getBoundsFunc;
        /// <summary>
        /// Counts accepted Insert calls, not distinct items: inserting the same item twice adds 2
        /// here and two entries to allObjects, while a node's HashSet keeps only one.
        /// </summary>
        private int totalInsertedCount = 0;
        
        /// <summary>
        /// 获取树中允许的最大节点对象数
        /// </summary>
        public int MaxObjectsPerNode => maxObjectsPerNode;
        
        /// <summary>
        /// 获取树的最大深度
        /// </summary>
        public int MaxDepth => maxDepth;

        /// <summary>
        /// 获取已插入的点总数
        /// </summary>
        public int TotalInsertedCount => totalInsertedCount;
        
        // 存储所有对象的列表，用于搜索
        private List<T> allObjects = new List<T>();
        
        /// <summary>
        /// 构造函数 - 初始化八叉树
        /// </summary>
        public Octree(Bounds boundary, Func<T, Bounds> getBoundsFunc, int maxObjectsPerNode = 8, int maxDepth = 6)
        {
            // The root is built before the limits below are set, which works because Node only
            // reads maxObjectsPerNode and maxDepth through this reference when Insert runs.
            this.root = new Node(boundary, 0, getBoundsFunc, this);
            this.getBoundsFunc = getBoundsFunc ?? throw new ArgumentNullException(nameof(getBoundsFunc));
            // Values below 1 are raised to 1, so a leaf holding a single item never splits.
            this.maxObjectsPerNode = Math.Max(1, maxObjectsPerNode);
            this.maxDepth = Math.Max(1, maxDepth);
        }

        /// <summary>
        /// 将对象插入八叉树
        /// </summary>
        public bool Insert(T item)
        {
            // For value types such as Vector3 this test is never true; null is the only input that
            // makes Insert return false.
            if (item == null)
            {
                Debug.LogWarning("尝试插入空对象到八叉树");
                return false;
            }

            Bounds itemBounds = getBoundsFunc(item);
            Bounds expandedBounds = root.boundary;
            Vector3 extents = expandedBounds.extents;
            // Bounds.Expand grows the size by the given amount, so each face moves out by a
            // twentieth of the extents: extents of 10 become 10.5. Only the item's center is
            // tested against this looser box, while Node.Insert tests the whole item box against
            // the unexpanded root.
            expandedBounds.Expand(extents * 0.1f); // 增大边界10%以确保边缘点也被包含
            
            if (!expandedBounds.Contains(itemBounds.center))
            {
                Debug.LogWarning($"对象 {item} 超出八叉树边界，强制添加到根节点");
                // 添加到根节点的特殊处理
                if (root.objects == null)
                {
                    root.objects = new HashSet<T>();
                }
                // The root can hold items of its own even after it has split, which is why
                // Node.FindNearest scans objects before children.
                root.objects.Add(item);
                allObjects.Add(item);
                totalInsertedCount++;
                return true;
            }

            // 正常插入流程
            if (root.Insert(item))
            {
                // Every accepted item is recorded here however many cells the tree stored it in,
                // so allObjects has exactly one entry per accepted call.
                allObjects.Add(item);
                totalInsertedCount++;
                return true;
            }
            
            // 失败时也强制添加到根节点
            Debug.LogWarning($"插入失败，强制添加到根节点: {item}");
            // Reached when root.Insert returns false, which only happens when the item's box
            // misses the real root box, for example when its center lies inside the margin added
            // above. Such items are kept the same way as out-of-bounds ones.
            if (root.objects == null)
            {
                root.objects = new HashSet<T>();
            }
            root.objects.Add(item);
            allObjects.Add(item);
            totalInsertedCount++;
            return true;
        }

        /// <summary>
        /// 获取已插入的点总数
        /// </summary>
        public int GetTotalInsertedCount()
        {
            // Same value as TotalInsertedCount.
            return totalInsertedCount;
        }

        /// <summary>
        /// 获取八叉树中最接近的对象
        /// </summary>
        public T FindNearest(Vector3 target, out bool found, float maxDistance = float.MaxValue)
        {
            found = false;
            T nearest = default;
            // With the default float.MaxValue the square overflows to positive infinity, so any
            // finite distance qualifies; with maxDistance 5, only centers closer than 5 (squared
            // 25) can be returned.
            float minDistanceSquared = maxDistance * maxDistance;
            
            // 首先查找当前直接包含对象
            if (allObjects.Count > 0)
            {
                // This linear pass covers every accepted item, including those the tree walk below
                // does not visit.
                for (int i = 0; i < allObjects.Count; i++)
                {
                    // The distance is squared to match minDistanceSquared; because the test is
                    // strict, ties keep the earlier item.
                    float distance = Vector3.Distance(target, GetObjectCenter(allObjects[i]));
                    float distSq = distance * distance;
                    if (distSq < minDistanceSquared)
                    {
                        nearest = allObjects[i];
                        minDistanceSquared = distSq;
                        found = true;
                    }
                }
            }
            
            // 然后查找树中的对象
            if (allObjects.Count > 0)
            {
                // The tree walk starts from the best distance found above and replaces the result
                // only with a strictly closer object, so it can refine nearest but never undo the
                // list pass.
                root.FindNearest(target, ref nearest, ref minDistanceSquared, ref found);
            }
            
            // 如果没有找到任何对象
            if (!found)
            {
                // Reached when allObjects is empty or no center lies closer than maxDistance;
                // found stays false and the default of T is returned.
                Debug.LogWarning("未找到任何符合条件的对象");
                return default;
            }
            
            return nearest;
        }

        /// <summary>
        /// 获取对象的中心点
        /// </summary>
        private Vector3 GetObjectCenter(T obj)
        {
            // Only the box's center is used for distance, so an item's size never affects which
            // item is nearest.
            return getBoundsFunc(obj).center;
        }

        /// <summary>
        /// 八叉树节点类
        /// </summary>
        public class Node
        {
            public Bounds boundary;         // 节点的边界区域
            public HashSet<T> objects;      // 当前节点直接包含的对象
            public Node[] children;         // 子节点数组 (允许为null或长度为8的数组)
            
            /// <summary>
            /// The root is 0 and each Split passes depth + 1; this is compared with octree.maxDepth
            /// to stop splitting.
            /// </summary>
            private readonly int depth;
            private readonly Func<T, Bounds> getBoundsFunc;
            private readonly Octree<T> octree;
            
            public Node(Bounds boundary, int depth, Func<T, Bounds> getBoundsFunc, Octree<T> octree)
            {
                this.boundary = boundary;
                this.depth = depth;
                this.getBoundsFunc = getBoundsFunc;
                this.octree = octree;
                // Starts as an empty set, but Split may later set it to null, so every writer
                // checks for null first.
                this.objects = new HashSet<T>();
                this.children = null; // 初始没有子节点
            }

            public bool Insert(T item)
            {
                if (item == null) return false;
                
                Bounds itemBounds = getBoundsFunc(item);
                
                // 检查对象是否在当前节点范围内
                if (!IsOverlapping(boundary, itemBounds))
                {
                    // Bounds.Intersects counts touching faces as overlap, so a zero-size point
                    // lying on a cell face overlaps both cells that share it.
                    return false;
                }

                // 叶子节点还没分割，直接添加对象
                if (children == null)
                {
                    if (objects == null)
                    {
                        objects = new HashSet<T>();
                    }
                    
                    // Adding an item that is already present leaves the set unchanged, yet the
                    // split test below still runs.
                    objects.Add(item);

                    // 如果达到最大容量并且未达到最大深度，则进行分割
                    if (objects.Count > octree.maxObjectsPerNode && depth < octree.maxDepth)
                    {
                        // With the defaults, the ninth item at depth 2 makes Count 9 > 8 and the
                        // leaf splits, while a leaf at depth 6 just keeps growing.
                        Split();
                    }
                    
                    return true;
                }
                else
                {
                    // 已经有子节点，尝试插入到子节点
                    bool inserted = false;
                    // There is no break, so the item goes into every child whose box it touches:
                    // an item spanning a split plane, or a point lying on one, is stored in
                    // several cells.
                    for (int i = 0; i < children.Length; i++)
                    {
                        if (children[i] != null && children[i].Insert(item))
                        {
                            inserted = true;
                        }
                    }
                    
                    // 如果子节点没有插入成功，添加到当前节点
                    if (!inserted)
                    {
                        if (objects == null)
                        {
                            objects = new HashSet<T>();
                        }
                        // An item is kept at this node only when no child's box touches it.
                        objects.Add(item);
                        return true;
                    }
                    
                    return inserted;
                }
            }
            
            // 分割节点为8个子节点
            private void Split()
            {
                // 计算子立方体的大小和中心点
                Vector3 childExtents = boundary.extents / 2f;
                Vector3 center = boundary.center;
                
                // childExtents is half the parent's extents, so each child is half the parent's
                // size on each axis: a parent of size 8 centered at the origin gives children of
                // size 4 centered at ±2 on each axis.
                Vector3[] childCenters = new Vector3[8]
                {
                    new Vector3(center.x + childExtents.x, center.y + childExtents.y, center.z + childExtents.z),
                    new Vector3(center.x + childExtents.x, center.y - childExtents.y, center.z + childExtents.z),
                    new Vector3(center.x - childExtents.x, center.y - childExtents.y, center.z + childExtents.z),
                    new Vector3(center.x - childExtents.x, center.y + childExtents.y, center.z + childExtents.z),
                    new Vector3(center.x + childExtents.x, center.y + childExtents.y, center.z - childExtents.z),
                    new Vector3(center.x + childExtents.x, center.y - childExtents.y, center.z - childExtents.z),
                    new Vector3(center.x - childExtents.x, center.y - childExtents.y, center.z - childExtents.z),
                    new Vector3(center.x - childExtents.x, center.y + childExtents.y, center.z - childExtents.z)
                };

                children = new Node[8];
                for (int i = 0; i < 8; i++)
                {
                    // The Bounds constructor takes a full size, hence childExtents * 2f.
                    children[i] = new Node(new Bounds(childCenters[i], childExtents * 2f), depth + 1, getBoundsFunc, octree);
                }
                
                // 将本地存储的对象重新分配到子节点
                if (objects != null)
                {
                    // The set is copied to a list before clearing because the loop below re-adds
                    // leftovers to the same set.
                    List<T> objectList = new List<T>(objects);
                    objects.Clear();
                    
                    foreach (T obj in objectList)
                    {
                        bool inserted = false;
                        for (int i = 0; i < children.Length; i++)
                        {
                            // A child's Insert may split it again at once if more than
                            // maxObjectsPerNode of these items fall into it and its depth is still
                            // below maxDepth.
                            if (children[i] != null && children[i].Insert(obj))
                            {
                                inserted = true;
                            }
                        }
                        
                        // 如果对象无法插入任何子节点，则保留在当前节点
                        if (!inserted)
                        {
                            objects.Add(obj);
                        }
                    }
                    
                    // A split node with no leftover items ends with objects set to null; both
                    // Insert paths re-create the set when needed.
                    if (objects.Count == 0)
                        objects = null; // 清空所有对象时释放内存
                }
            }
            
            // 寻找最近的点
            internal void FindNearest(Vector3 target, ref T nearest, ref float minDistanceSquared, ref bool found)
            {
                // 搜索当前节点对象
                if (objects != null)
                {
                    foreach (T obj in objects)
                    {
                        // Squared lengths are compared directly, in the same units as
                        // minDistanceSquared from Octree.FindNearest.
                        float distance = (target - getBoundsFunc(obj).center).sqrMagnitude;
                        if (distance < minDistanceSquared)
                        {
                            nearest = obj;
                            minDistanceSquared = distance;
                            found = true;
                        }
                    }
                }

                // 如果有子节点，搜索子节点
                if (children != null)
                {
                    // The walk only descends into children whose box contains the target point, so
                    // objects stored only in other children are not visited by it.
                    for (int i = 0; i < 8; i++)
                    {
                        // 只搜索可能包含更近点的子节点
                        if (children[i] != null && 
                            children[i].boundary.Contains(target))
                        {
                            children[i].FindNearest(target, ref nearest, ref minDistanceSquared, ref found);
                        }
                    }
                }
            }

            // 检查两个边界盒是否相交
            private bool IsOverlapping(Bounds a, Bounds b)
            {
                return a.Intersects(b);
            }
            
            // 计算点到边界盒的距离平方
            private float GetDistanceToBoundsSquared(Vector3 point, Bounds bounds)
            {
                Vector3 closestPoint = bounds.ClosestPoint(point);
                return (point - closestPoint).sqrMagnitude;
            }
        }
    }
}
