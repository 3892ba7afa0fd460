/*
 * Indexes objects by the rectangle each one reports through QuadTreeDiscernRectRange, inside a
 * fixed root boundary. Each node starts as a leaf holding a set of objects. When a leaf holds more
 * than five objects and sits above depth four, it splits into four quarters and pushes its objects
 * down, and a null set then marks it as internal. Insertion and range queries descend by quadrant,
 * choosing a single child when a rect lies strictly inside one quarter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.Type;

namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// 四叉树
    /// </summary>
    public class QuadTree<T> where T : ICanStoredByQuadTree
    {
        private enum NodeQuadrant
        {
            LeftTop = 0,
            LeftBottom = 1,
            RightTop = 2,
            RightBottom = 3
        }

        /// <summary>
        /// A leaf splits when it holds more than this many objects.
        /// </summary>
        private static readonly int MAX_OBJECT_COUNT = 5;
        /// <summary>
        /// Nodes at this depth never split, so their sets can grow without limit.
        /// </summary>
        private static readonly int MAX_DEEP = 4;

        private class Node
        {
            private Rect boundary;
            private readonly int deep;
            private HashSet<T> objectSet = null;
            /// <summary>
            /// Indexed by NodeQuadrant; the entries stay null until Split fills all four.
            /// </summary>
            private Node[] childs;

            public Node(Rect boundary, int deep)
            {
                this.boundary = boundary;
                this.deep = deep;
                this.objectSet = new HashSet<T>();
                this.childs = new Node[4];
            }

            /// <summary>
            /// 插入元素
            /// </summary>
            /// <param name="t">元素</param>
            /// <returns>是否插入成功</returns>
            public bool Insert(T t)
            {
                var rect = t.QuadTreeDiscernRectRange();
                // Only the rect's minimum corner is checked. Rect.Contains excludes the max edges,
                // so a rect starting exactly on the boundary's xMax or yMax edge is rejected.
                if (!boundary.Contains(rect.position)) { return false; }
                if (objectSet is null)
                {
                    if (QuadrantOf(rect, out var quadrant))
                        return childs[(int)quadrant].Insert(t);
                    // An object whose rect touches or crosses either centre line goes, as at the
                    // root, to the child that holds its minimum corner.
                    foreach (var child in childs)
                        if (child.Insert(t)) return true;
                    throw new Exception($"元素插入位置无效{t} > {rect}");
                }
                // Adding an object already in the set leaves the set unchanged but still returns
                // true.
                objectSet.Add(t);
                if (objectSet.Count > MAX_OBJECT_COUNT && deep < MAX_DEEP)
                    Split();
                return true;
            }

            /// <summary>
            /// 分裂
            /// </summary>
            private void Split()
            {
                var half_width = boundary.width * 0.5f;
                var half_height = boundary.height * 0.5f;
                var center_x = boundary.x + half_width;
                var center_y = boundary.y + half_height;
                var childDeep = deep + 1;

                // Child order matches NodeQuadrant, with "top" meaning the half with the larger y.
                childs[0] = new Node(new Rect(boundary.x, center_y, half_width, half_height), childDeep);
                childs[1] = new Node(new Rect(boundary.x, boundary.y, half_width, half_height), childDeep);
                childs[2] = new Node(new Rect(center_x, center_y, half_width, half_height), childDeep);
                childs[3] = new Node(new Rect(center_x, boundary.y, half_width, half_height), childDeep);

                var objs = objectSet;
                // The set must be cleared first so the Insert calls below see an internal node and
                // route each object to a child instead of back into this set.
                objectSet = null;
                foreach (var obj in objs)
                {
                    Insert(obj);
                }
            }

            /// <summary>
            /// 节点所处象限
            /// </summary>
            /// <returns>是否存在节点</returns>
            private bool QuadrantOf(Rect rect, out NodeQuadrant quadrant)
            {
                var center_x = boundary.x + boundary.width * 0.5f;
                var center_y = boundary.y + boundary.height * 0.5f;
                // The comparisons are strict, so a rect that touches or crosses a centre line fits
                // no single quadrant.
                if (rect.xMax < center_x && rect.yMin > center_y) 
                {
                    quadrant = NodeQuadrant.LeftTop;
                    return true;
                }
                else if (rect.xMax < center_x && rect.yMax < center_y)
                {
                    quadrant = NodeQuadrant.LeftBottom;
                    return true;
                }
                else if (rect.xMin > center_x && rect.yMin > center_y)
                {
                    quadrant = NodeQuadrant.RightTop;
                    return true;
                }
                else if (rect.xMin > center_x && rect.yMax < center_y)
                {
                    quadrant = NodeQuadrant.RightBottom;
                    return true;
                }
                quadrant = (NodeQuadrant)(-1);
                return false;
            }

            /// <summary>
            /// 查询
            /// </summary>
            /// <param name="retArea">查询区域</param>
            public HashSet<T> Retrieve(Rect retArea)
            {
                // Only an area with no width and no height is rejected here.
                if (retArea.height <= 0 && retArea.width <= 0) return new HashSet<T>();
                if (objectSet != null) 
                    return objectSet;

                var result = new HashSet<T>();
                if (QuadrantOf(retArea, out var quadrant))
                    return childs[(int)quadrant].Retrieve(retArea);
                else
                    foreach (var child in childs)
                    {
                        // Each child gets the part of the area clipped to its boundary through
                        // Intersect, and children whose part IsEmpty are skipped.
                        var overlapArea = child.boundary.Intersect(retArea);
                        if (!overlapArea.IsEmpty())
                            result.UnionWith(child.Retrieve(overlapArea));
                    }
                return result;
            }
        }

        private Node root;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="boundary">限定范围</param>
        public QuadTree(Rect boundary)
        {
            root = new Node(boundary, 0);
        }

        /// <summary>
        /// 插入元素
        /// </summary>
        public bool Insert(T t)
        {
            return root.Insert(t);
        }

        /// <summary>
        /// 进行范围查询
        /// </summary>
        /// <param name="retArea">查询范围</param>
        /// <returns>返回在该范围内对象的集合</returns>
        public HashSet<T> Retrieve(Rect retArea)
        {
            return root.Retrieve(retArea);
        }

        /// <summary>
        /// 绘制调试网格
        /// </summary>
        public void DrawGrid()
        {

        }
    }
}
