/*
 * Indexes items of any type by a rectangle taken from getRectFunc, in a tree of nodes where each
 * node either holds items itself (objects non-null, a leaf) or has four quadrant children (objects
 * null). Insert pushes an item down to every leaf whose bounds it touches, splitting a leaf once
 * it holds maxObjectsPerNode items unless it sits at maxDepth. Retrieve gathers items overlapping
 * an area into one shared set, FindNearest walks nodes nearest-first while pruning by the best
 * squared distance so far, and DrawGrid outlines every node. QuadTreeExtensions turns vectors and
 * transforms into rects and bulk-loads a tree from a collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    #region 2D QuadTree
    public class QuadTree<T>
    {
        private Node root;
        private Func<T, Rect> getRectFunc;

        public Rect RootRect => root == null ? Rect.zero : root.boundary;

        /// <summary>
        /// Enumerating a Node yields its leaf nodes, so this counts leaves rather than stored
        /// items; an item spanning several leaves lives in each of them.
        /// </summary>
        public int Count => root.Count();

        private int maxObjectsPerNode = 5;
        private int maxDepth = 4;

        public QuadTree(Rect boundary, Func<T, Rect> getRectFunc, int maxObjectsPerNode = 5, int maxDepth = 4)
        {
            // Both limits are clamped to at least 1; with maxDepth 4, nodes at depth 4 never
            // split, giving at most five levels.
            this.maxObjectsPerNode = Math.Max(1, maxObjectsPerNode);
            this.maxDepth = Math.Max(1, maxDepth);

            root = new Node(boundary, 0, getRectFunc, this);
            this.getRectFunc = getRectFunc ?? throw new ArgumentNullException(nameof(getRectFunc));
        }

        public bool Insert(T item) => root.Insert(item);

        /// <summary>
        /// Passing an existing set appends to it; since results go into a HashSet, an item stored
        /// in several leaves appears once.
        /// </summary>
        public HashSet<T> Retrieve(Rect area, HashSet<T> result = null) => root.Retrieve(area, result);

        public T FindNearest(Vector2 target, float maxDistance = float.MaxValue)
        {
            T result = default;
            // maxDistance bounds the search; float.MaxValue squared overflows to infinity, so by
            // default any item qualifies. If nothing is closer, default(T) is returned.
            float minDistanceSquared = maxDistance * maxDistance;
            root.FindNearest(target, ref result, ref minDistanceSquared);
            return result;
        }

        public void DrawGrid() => root.DrawGrid(Color.white);

        private class Node : IEnumerable<Node>
        {
            internal Rect boundary;
            internal HashSet<T> objects = new HashSet<T>();
            internal Node[] children;
            internal readonly int depth;
            internal readonly Func<T, Rect> getRectFunc;

            internal readonly QuadTree<T> tree;

            public Node(Rect boundary, int depth, Func<T, Rect> getRectFunc, QuadTree<T> tree)
            {
                this.boundary = boundary;
                this.depth = depth;
                this.getRectFunc = getRectFunc;
                this.tree = tree;

                children = null;
            }

            public bool Insert(T item)
            {
                Rect itemRect = getRectFunc(item);
                // Returns false for items outside this node's bounds, so the caller learns whether
                // any node accepted the item; an item touching the boundary belongs to the node.
                if (itemRect.xMax < boundary.x || itemRect.x > boundary.xMax || itemRect.yMax < boundary.y || itemRect.y > boundary.yMax) return false;

                // A leaf takes the item while below capacity, or always at maxDepth; a HashSet
                // ignores a repeated item but this still returns true. Interior nodes have objects
                // null and fall through.
                if (objects != null && (objects.Count < tree.maxObjectsPerNode || depth >= tree.maxDepth))
                {
                    objects.Add(item);
                    return true;
                }

                if (children == null) Split();

                // Every child is tried, not just the first match, so an item straddling a split
                // line is stored in each child it touches.
                bool insertedInChild = false;
                foreach (var child in children)
                {
                    if (child.Insert(item))
                    {
                        insertedInChild = true;
                    }
                }

                return insertedInChild;
            }

            private void Split()
            {
                float halfWidth = boundary.width / 2;
                float halfHeight = boundary.height / 2;
                float midX = boundary.x + halfWidth;
                float midY = boundary.y + halfHeight;

                // Child order: 0 is low x and low y, 1 high x, 2 high y, 3 both high; e.g.
                // boundary (0,0,100,50) gives halves 50 by 25 and children at (0,0), (50,0),
                // (0,25) and (50,25).
                children = new Node[4];
                children[0] = new Node(new Rect(boundary.x, boundary.y, halfWidth, halfHeight), depth + 1, getRectFunc, tree);
                children[1] = new Node(new Rect(midX, boundary.y, halfWidth, halfHeight), depth + 1, getRectFunc, tree);
                children[2] = new Node(new Rect(boundary.x, midY, halfWidth, halfHeight), depth + 1, getRectFunc, tree);
                children[3] = new Node(new Rect(midX, midY, halfWidth, halfHeight), depth + 1, getRectFunc, tree);

                var storedItems = new List<T>(objects);
                objects.Clear();
                // objects must be null before the reinsertion, otherwise Insert would put the
                // items straight back into this node; null also marks the node as interior for
                // every other method.
                objects = null;

                foreach (T item in storedItems)
                {
                    Insert(item);
                }
            }

            public void FindNearest(Vector2 target, ref T nearest, ref float minDistanceSquared)
            {
                // Prunes the whole subtree when even its nearest edge is no closer than the best
                // found so far.
                if (GetDistanceToRectSquared(target, boundary) >= minDistanceSquared) return;

                if (objects != null)
                {
                    foreach (var item in objects)
                    {
                        Rect itemRect = getRectFunc(item);
                        // Distance is to the nearest point of the item's rect, zero when the
                        // target is inside; ties keep the earlier item because the test is strict.
                        float distanceSquared = GetDistanceToRectSquared(target, itemRect);

                        if (distanceSquared < minDistanceSquared)
                        {
                            minDistanceSquared = distanceSquared;
                            nearest = item;
                        }
                    }
                }

                if (children != null)
                {
                    var childrenDistances = new List<Tuple<Node, float>>();
                    foreach (var child in children)
                    {
                        float distance = child.GetDistanceToRectSquared(target, child.boundary);
                        childrenDistances.Add(Tuple.Create(child, distance));
                    }

                    // Visiting the nearest child first shrinks minDistanceSquared early, so the
                    // check below can skip farther children using the updated value.
                    childrenDistances.Sort((a, b) => a.Item2.CompareTo(b.Item2));

                    foreach (var child in childrenDistances)
                    {
                        if (child.Item2 < minDistanceSquared)
                        {
                            child.Item1.FindNearest(target, ref nearest, ref minDistanceSquared);
                        }
                    }
                }
            }

            public HashSet<T> Retrieve(Rect area, HashSet<T> result)
            {
                if (result == null) result = new HashSet<T>();
                // IsOverlapping uses strict comparisons, so rects that only share an edge do not
                // overlap; a point lying exactly on the area's edge is not returned.
                if (!IsOverlapping(boundary, area)) return result;

                if (objects != null)
                {
                    foreach (T item in objects)
                    {
                        if (IsOverlapping(getRectFunc(item), area))
                        {
                            result.Add(item);
                        }
                    }
                }

                if (children != null)
                {
                    foreach (var child in children)
                    {
                        // The child fills the same result set it is given.
                        foreach (var item in child.Retrieve(area, result))
                        {
                            result.Add(item);
                        }

                    }
                }

                return result;
            }

            public void DrawGrid(Color color)
            {
                // Debug.DrawLine with no duration draws for a single frame in the Scene view, so
                // DrawGrid has to be called every frame to stay visible.
                Debug.DrawLine(new Vector2(boundary.x, boundary.y), new Vector2(boundary.xMax, boundary.y), color);
                Debug.DrawLine(new Vector2(boundary.x, boundary.y), new Vector2(boundary.x, boundary.yMax), color);
                Debug.DrawLine(new Vector2(boundary.xMax, boundary.y), new Vector2(boundary.xMax, boundary.yMax), color);
                Debug.DrawLine(new Vector2(boundary.x, boundary.yMax), new Vector2(boundary.xMax, boundary.yMax), color);

                if (children != null)
                {
                    foreach (var child in children)
                    {
                        child.DrawGrid(color);
                    }
                }
            }

            private bool IsOverlapping(Rect a, Rect b)
            {
                return a.x < b.xMax && a.xMax > b.x &&
                       a.y < b.yMax && a.yMax > b.y;
            }

            private float GetDistanceToRectSquared(Vector2 point, Rect rect)
            {
                // Gap outside the rect on each axis, zero when inside that span; e.g. point (5,2)
                // and rect (0,0,3,3) give dx 2, dy 0, result 4.
                float dx = Mathf.Max(rect.x - point.x, point.x - rect.xMax, 0);
                float dy = Mathf.Max(rect.y - point.y, point.y - rect.yMax, 0);
                return dx * dx + dy * dy;
            }

            public IEnumerator<Node> GetEnumerator()
            {
                // Only leaves have a non-null objects set, so a leaf yields itself and an interior
                // node yields the leaves of its four children recursively.
                if (objects != null)
                {
                    yield return this;
                    yield break;
                }

                foreach (Node node in children)
                {
                    foreach (Node child in node)
                    {
                        yield return child;
                    }
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public static class QuadTreeExtensions
    {
        /// <summary>
        /// Points become zero-size rects, stored in every leaf whose boundary contains them (edges
        /// included, so a point on a split line goes to both sides).
        /// </summary>
        public static Rect ToQuadTreeRect(this Vector2 vector) => new(vector, Vector2.zero);
        /// <summary>
        /// The z coordinate is dropped.
        /// </summary>
        public static Rect ToQuadTreeRect(this Vector3 vector) => new(vector.x, vector.y, 0, 0);
        public static Rect ToQuadTreeRect(this Rect rect) => rect;
        /// <summary>
        /// RectTransform.rect is in the transform's local space, unlike the Transform overload
        /// below, which uses the world position as a zero-size rect.
        /// </summary>
        public static Rect ToQuadTreeRect(this RectTransform transform) => transform.rect;

        public static Rect ToQuadTreeRect(this Transform transform)
        {
            Vector3 pos = transform.position;
            return new Rect(pos.x, pos.y, 0, 0);
        }

        /// <summary>
        /// 创建一个存放任意物体集合的四叉树留空。
        /// </summary>
        public static QuadTree<T> CreateQuadTree<T>(this IEnumerable<T> collection, Rect boundary, Func<T, Rect> getRectFunc)
        {
            QuadTree<T> quadTree = new(boundary, getRectFunc);
            // Items whose rect lies outside boundary are rejected by Insert and left out of the
            // tree.
            foreach (var item in collection)
            {
                quadTree.Insert(item);
            }

            return quadTree;
        }
    }

    #endregion
}
