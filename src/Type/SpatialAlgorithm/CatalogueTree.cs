/*
 * Builds a tree of named nodes addressed by separator-delimited paths, where each node holds an
 * optional value, a parent link and an ordered child list. GetDirectory walks a path lazily from
 * the calling node, resolving "..", "." and "ROOT" and creating missing named nodes, while
 * AddByPath only matches or creates names case-insensitively. Both grow the tree through AddChild,
 * which sets Parent links so GetRootNode and ".." can climb back up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    public class CatalogueTree<T>
    {
        public string PathName;
        /// <summary>
        /// True until a value is assigned: nodes made by path walks start empty, while the public
        /// constructor and the Value setter mark the value as present.
        /// </summary>
        bool valueIsNull; // 表示值是否为空
        T value;
        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                valueIsNull = false;
            }
        }
        public bool ValueValid => !valueIsNull;
        public CatalogueTree<T> Parent = null;
        public CatalogueTree<T> this[int index] => Children[index];
        public List<CatalogueTree<T>> Children = new List<CatalogueTree<T>>();
        public CatalogueTree(string path, T value)
        {
            PathName = "ROOT";
            Parent = null;
            this.value = value;
            valueIsNull = false;
            // GetDirectory is an iterator, so this empty loop is what actually runs it; without
            // enumerating it, no nodes along the path would be created under this root.
            foreach (var node in GetDirectory(path)) { }
        }
        internal CatalogueTree(string path)
        {
            PathName = path;
            value = default(T);
            valueIsNull = true;
        }
        public void AddChild(CatalogueTree<T> child)
        {
            // A null child is still appended to the list but gets no parent link.
            if (child != null)
                child.Parent = this;
            Children.Add(child);
        }
        public CatalogueTree<T> AddByPath(string relativePath)
        {
            // No segment is special here, so "..", "." or "ROOT" become ordinary child names; e.g.
            // "a/B" from a node with child "A" moves into A and then creates B under it.
            var sourcePath = relativePath.Split(separator);
            CatalogueTree<T> current = this;
            foreach (var part in sourcePath)
            {
                bool found = false;
                foreach (var item in current.Children)
                    if (item.PathName.Equals(part, StringComparison.OrdinalIgnoreCase))
                    {
                        current = item;
                        found = true;
                        break;
                    }
                if (!found)
                {
                    var newNode = new CatalogueTree<T>(part);
                    current.AddChild(newNode);
                    current = newNode;
                }
            }
            return current;
        }
        public CatalogueTree<T> GetRootNode()
        {
            CatalogueTree<T> root = this;
            while (root.Parent != null) root = root.Parent;
            return root;
        }
        public IEnumerable<CatalogueTree<T>> GetDirectory(string path, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase, bool allowCreatNode = true, bool forceDebugMember = false, bool allowDebugOrder = false)
        {
            var sourcePath = path.Split(separator);
            var current = this;
            // Set once ROOT or a named segment is seen; after that "." and ".." throw unless
            // allowDebugOrder, so "../x" is accepted but "x/../y" is not.
            bool isPathSequential = false;
            for (int i = 0; i < sourcePath.Length; i++)
            {
                var part = sourcePath[i];
                if (string.IsNullOrEmpty(part))
                    throw new ArgumentException("路径错误：传入的路径片段为空，或存在连续的两个分隔符");
                switch (part)
                {
                    //当前存在顺序的路径，又来了父路径跳跃标记
                    case string p when p is "..":
                        if (isPathSequential && !allowDebugOrder) throw new Exception("路径错误：错误的混用路径控制符号，不可以在顺序的路径中穿插跳跃");
                        current = current.Parent;
                        if (forceDebugMember) yield return current;
                        break;
                    //当前存在顺序的路径，又来了已知节点跳跃标记
                    case string p when p is ".":
                        if (isPathSequential && !allowDebugOrder) throw new Exception("路径错误：错误的混用路径控制符号，不可以在顺序的路径中穿插跳跃");
                        break;
                    //检测是否存在跟节点标记
                    case string p when p is "ROOT":
                        if (i > 0 && !allowDebugOrder) throw new Exception("路径错误：错误的混用路径控制符号，根标记必须在第一位");
                        isPathSequential = true;
                        current = GetRootNode();
                        if (forceDebugMember) yield return current;
                        break;
                    default:
                        {
                            isPathSequential = true;
                            bool found = false;
                            for (int j = 0; j < current.Children.Count; j++)
                            {
                                if (current[j].PathName.Equals(part, stringComparison))
                                {
                                    current = current[j];
                                    found = true;
                                    break;
                                }
                            }
                            if (!found && !allowCreatNode) throw new Exception("路径不存在，且不允许自动创建节点");
                            if (!found)
                            {
                                var newNode = new CatalogueTree<T>(part);
                                current.AddChild(newNode);
                                current = newNode;
                            }
                            // Named segments are always yielded, ".." and ROOT nodes only with
                            // forceDebugMember, and "." never, so "../a/b" from a node yields a
                            // and then b.
                            yield return current;
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Static in a generic class, so each closed CatalogueTree&lt;T&gt; type has its own
        /// separator; changing it affects every later Split for that T.
        /// </summary>
        public static char separator = '/';
    }
}
