/*
 * Stores path-like strings as a tree of CataloguesTreeNode under a fixed root node. AddText splits
 * text by a separator and, for each trimmed non-empty segment, reuses a child whose text matches
 * ignoring case or creates one, recording the separator on the node where the text ends. The
 * ICollection<string> members use a space as the separator, and their lookups match either any
 * node's text or the end of a space-separated path. Changes set isDirty; enumeration first calls
 * MaintainTree, which sorts every node's children by Priority, then yields node texts depth-first,
 * parent before children. RemoveNode detaches a subtree and then prunes ancestors left as empty
 * leaves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// 支持双向向量链，优先级更高的节点会被放至父节点列表的头部，值类型节点可以指定多种分词符，Add添加不在指定路径的分词符会新建一个路径，Remove会在需要时移除空路径
    /// </summary>
    public class CataloguesTree : ICollection<string>
    {
        /// <summary>
        /// Root is never removed by RemoveNode or Clear and is left out of enumeration and Count,
        /// but FindNodesByText does test its text.
        /// </summary>
        public CataloguesTreeNode Root { get; private set; }
        /// <summary>
        /// Set by any change that may need a re-sort and cleared only by MaintainTree; AddText sets
        /// it only when it creates a node.
        /// </summary>
        private bool isDirty;

        public CataloguesTree()
        {
            Root = new CataloguesTreeNode("ROOT");
            isDirty = false;
        }

        #region 节点操作方法

        /// <summary>
        /// 添加文本到树中，自动创建所有必要的父节点
        /// </summary>
        /// <param name="text">要添加的文本</param>
        /// <param name="separator">分隔符</param>
        /// <returns>新添加的节点</returns>
        public CataloguesTreeNode AddText(string text, char separator)
        {
            if (string.IsNullOrEmpty(text)) throw new System.ArgumentException("文本不能为空", nameof(text));

            // Split keeps empty segments: "a//b" with '/' gives "a", "", "b", and the empty one is
            // skipped below, so the path is a then b.
            var parts = text.Split(separator);
            CataloguesTreeNode current = Root;

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (string.IsNullOrEmpty(part)) continue;

                // 查找匹配的子节点
                CataloguesTreeNode child = null;
                foreach (var item in current.Children)
                {
                    // Matching ignores case, so "Foo/bar" and "foo/BAR" end at the same node,
                    // which keeps the spelling it was created with.
                    if (item.Text.Equals(part, System.StringComparison.OrdinalIgnoreCase))
                    {
                        child = item;
                        break;
                    }
                }

                // 如果没有找到，创建新节点
                if (child == null)
                {
                    child = new CataloguesTreeNode(part);
                    current.AddChild(child);
                    isDirty = true;
                }

                // 如果是最后一个部分，保存分隔符记录
                if (i == parts.Length - 1)
                {
                    // The separator is recorded only when the last raw segment is non-empty: for
                    // "a/b/" the last segment is empty and skipped, so b gets no separator, and
                    // CleanupUnusedNodes may later prune it.
                    child.Separators.Add(separator);
                }

                current = child;
            }

            // If every segment is empty, such as "/" with '/', nothing is created and Root itself
            // is returned.
            return current;
        }

        /// <summary>
        /// 插入节点到指定位置
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="text">节点文本</param>
        /// <param name="index">插入位置索引，如果超出范围则添加到末尾</param>
        /// <returns>新插入的节点</returns>
        public CataloguesTreeNode InsertNode(CataloguesTreeNode parentNode, string text, int? index = null)
        {
            if (parentNode == null) throw new System.ArgumentNullException(nameof(parentNode));
            if (string.IsNullOrEmpty(text)) throw new System.ArgumentException("文本不能为空", nameof(text));

            // 创建新节点并插入
            var newNode = new CataloguesTreeNode(text);
            // An index equal to Count appends; a missing, negative or larger index falls back to
            // AddChild instead of throwing. No check is made for a sibling with the same text, so
            // duplicates can arise here.
            if (index.HasValue && index.Value >= 0 && index.Value <= parentNode.Children.Count)
            {
                // InsertChild renumbers every sibling's Priority to its position, while AddChild
                // leaves Priority at int.MaxValue, so appended nodes sort after numbered ones.
                parentNode.InsertChild(index.Value, newNode);
            }
            else
            {
                parentNode.AddChild(newNode);
            }

            isDirty = true;
            return newNode;
        }

        /// <summary>
        /// 根据文本查找指定路径下的所有节点
        /// </summary>
        /// <param name="text">要查找的文本</param>
        /// <param name="caseSensitive">大小写敏感设置</param>
        /// <returns>所有匹配的节点</returns>
        public IEnumerable<CataloguesTreeNode> FindNodesByText(string text, bool caseSensitive = false)
        {
            var comparison = caseSensitive ? ComparisonType.CaseSensitive : ComparisonType.CaseInsensitive;
            // Root is tested like any other node, so a search for its own text yields it. The
            // result is lazy: the walk runs only as it is enumerated.
            return FindNodesByTextRecursive(Root, text, comparison);
        }

        /// <summary>
        /// 递归查找文本匹配的节点
        /// </summary>
        private IEnumerable<CataloguesTreeNode> FindNodesByTextRecursive(CataloguesTreeNode node, string text, ComparisonType comparison)
        {
            if (node == null) yield break;

            // 根据大小写敏感设置比较文本
            bool isMatch = false;
            if (comparison == ComparisonType.CaseSensitive)
            {
                // Ordinal comparison: with case sensitivity on, "A" and "a" differ.
                isMatch = node.Text == text;
            }
            else
            {
                isMatch = node.Text.Equals(text, System.StringComparison.OrdinalIgnoreCase);
            }

            if (isMatch)
                yield return node;

            // Children are visited in their current list order, so results come parent first and
            // follow the last sort or insertion.
            foreach (var child in node.Children)
            {
                foreach (var matchingNode in FindNodesByTextRecursive(child, text, comparison))
                {
                    yield return matchingNode;
                }
            }
        }

        /// <summary>
        /// Finds the node a separated path leads to, walking segments as AddText does (trimmed,
        /// empty ones skipped, case ignored); null when the path is not in the tree.
        /// </summary>
        public CataloguesTreeNode FindNodeByPath(string text, char separator)
        {
            CataloguesTreeNode current = Root;
            foreach (var part in text.Split(separator).Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                // FirstOrDefault takes the first matching child in list order, the same child
                // AddText would reuse, even when siblings share text.
                current = current.Children.FirstOrDefault(c => c.Text.Equals(part, System.StringComparison.OrdinalIgnoreCase));
                if (current == null) return null;
            }
            // A path with no non-empty segments, such as "" or "  ", stays at Root and is reported
            // as null, so this method never returns Root.
            return current == Root ? null : current;
        }

        /// <summary>
        /// 获取节点的所有直接子节点
        /// </summary>
        /// <param name="node">目标节点</param>
        /// <returns>直接子节点集合</returns>
        public IEnumerable<CataloguesTreeNode> GetChildNodes(CataloguesTreeNode node)
        {
            // Because the method is an iterator, this null check runs at the first MoveNext, not
            // when GetChildNodes is called.
            if (node == null) throw new System.ArgumentNullException(nameof(node));

            foreach (var child in node.Children)
            {
                yield return child;
            }
        }

        /// <summary>
        /// 获取所有叶节点（没有子节点的节点）
        /// </summary>
        /// <returns>所有叶节点</returns>
        public IEnumerable<CataloguesTreeNode> GetAllLeafNodes()
        {
            return GetLeafNodesRecursive(Root);
        }

        /// <summary>
        /// 递归获取所有叶节点
        /// </summary>
        private IEnumerable<CataloguesTreeNode> GetLeafNodesRecursive(CataloguesTreeNode node)
        {
            if (node == null) yield break;

            // A leaf ends the descent; on an empty tree Root has no children, so it is yielded as
            // the only leaf.
            if (node.IsLeaf)
            {
                yield return node;
                yield break;
            }

            foreach (var child in node.Children)
            {
                foreach (var leaf in GetLeafNodesRecursive(child))
                {
                    yield return leaf;
                }
            }
        }

        #endregion

        #region 树清理方法

        /// <summary>
        /// 移除指定节点及其子节点
        /// </summary>
        /// <param name="node">要移除的节点</param>
        /// <returns>是否成功移除</returns>
        public bool RemoveNode(CataloguesTreeNode node)
        {
            // Null and Root are refused, so the root can never be detached here.
            if (node == null || node == Root) return false;

            // A node already detached has a null parent and falls through to return false.
            var parent = node.parent;
            if (parent != null)
            {
                // Detaching the node carries its whole subtree with it, since the children stay
                // linked below it.
                bool removed = parent.RemoveChild(node);
                if (removed)
                {
                    isDirty = true;
                    // 清理可能出现的空路径
                    CleanupUnusedNodes(parent);
                }
                return removed;
            }
            return false;
        }

        /// <summary>
        /// 清理空节点
        /// </summary>
        private void CleanupUnusedNodes(CataloguesTreeNode node)
        {
            // The climb stops at Root, so Root is never pruned even when it is an empty leaf.
            if (node == null || node == Root) return;

            // 如果节点没有子节点且没有文本以它结尾（无分隔符记录），移除它
            if (node.IsLeaf && node.Separators.Count == 0)
            {
                // After AddText("a b", ' '), only b holds a separator; removing b leaves a as a
                // leaf with none, so a is pruned as well. A node that ended some added text keeps
                // its separator and stops the climb.
                var parent = node.parent;
                // The parent is read before RemoveChild because RemoveChild clears the child's
                // parent link.
                parent.RemoveChild(node);

                // 递归检查父节点
                CleanupUnusedNodes(parent);
            }
        }

        #endregion

        #region 排序与优化

        /// <summary>
        /// 在需要时对树进行排序
        /// </summary>
        public void MaintainTree()
        {
            // Skips the full recursive sort when nothing has changed since the last one.
            if (!isDirty) return;

            // List.Sort is not stable, so nodes with equal Priority, such as all nodes from
            // AddText at int.MaxValue, may change order after a sort.
            SortAllChildrenRecursive(Root);
            isDirty = false;
        }

        /// <summary>
        /// 递归排序所有子节点
        /// </summary>
        private void SortAllChildrenRecursive(CataloguesTreeNode node)
        {
            if (node == null) return;

            node.SortChildrenByPriority();

            foreach (var child in node.Children)
            {
                SortAllChildrenRecursive(child);
            }
        }

        #endregion

        #region ICollection<string>实现

        /// <summary>
        /// 获取树中节点总数
        /// </summary>
        public int Count
        {
            get
            {
                // Walks the whole tree on every call; Root is not counted, as enumeration never
                // yields it.
                int count = 0;
                CountNodesRecursive(Root, ref count);
                // The count includes Root, hence the minus one: Root with children a and b counts
                // 3 and returns 2. It counts nodes, not added strings, so Add("a b") alone gives
                // 2.
                return count - 1;
            }
        }

        /// <summary>
        /// 递归计算节点总数
        /// </summary>
        private void CountNodesRecursive(CataloguesTreeNode node, ref int count)
        {
            if (node == null) return;

            count++;

            foreach (var child in node.Children)
            {
                CountNodesRecursive(child, ref count);
            }
        }
        /// <summary>
        /// 树不是只读的
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// 添加节点到树的根节点下
        /// </summary>
        public void Add(string item)
        {
            // The text is split on spaces, so Add("a b") stores a two-level path and enumeration
            // yields "a" and "b" separately, not "a b".
            AddText(item, ' ');
        }

        /// <summary>
        /// 清空树，只保留根节点
        /// </summary>
        public void Clear()
        {
            // Clearing Root's child list drops the whole tree at once; Root itself stays.
            Root.Children.Clear();
            isDirty = true;
        }

        /// <summary>
        /// 判断树中是否包含指定文本的节点
        /// </summary>
        public bool Contains(string item)
        {
            // Matches any node at any depth, ignoring case, or the space-separated path Add makes.
            return FindNodesByText(item).Any() || FindNodeByPath(item, ' ') != null;
        }

        /// <summary>
        /// 复制树中所有节点文本到数组
        /// </summary>
        public void CopyTo(string[] array, int arrayIndex)
        {
            if (array == null) throw new System.ArgumentNullException(nameof(array));
            if (arrayIndex < 0 || arrayIndex >= array.Length) throw new System.ArgumentOutOfRangeException(nameof(arrayIndex));
            // arrayIndex must lie inside the array, so a zero-length array always throws here.
            // Count walks the tree once for the size check, and the copy loop walks it again.
            if (array.Length - arrayIndex < Count) throw new System.ArgumentException("目标数组容量不足");

            int index = arrayIndex;
            // Enumerating this calls MaintainTree, so the array receives texts in sorted order.
            foreach (var item in this)
            {
                array[index++] = item;
            }
        }

        /// <summary>
        /// 移除匹配文本的节点
        /// </summary>
        public bool Remove(string item)
        {
            // Matches are copied into a list first because RemoveNode changes child lists that the
            // lazy search would still be walking.
            var nodes = FindNodesByText(item).ToList();
            // Otherwise the end of the space-separated path Add makes, as for Contains.
            if (nodes.Count == 0 && FindNodeByPath(item, ' ') is CataloguesTreeNode pathNode) nodes.Add(pathNode);
            if (nodes.Count == 0) return false;
            foreach (var node in nodes)
            {
                RemoveNode(node);
            }
            // Returns true once anything matched, without checking each RemoveNode result.
            return true;
        }

        /// <summary>
        /// 获取枚举器
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            // 先排序再枚举，确保顺序正确
            MaintainTree();

            // MaintainTree has already run, so this lazy walk sees sorted children; a text shared
            // by several nodes is yielded once per node.
            return GetAllNodeTexts().GetEnumerator();
        }

        /// <summary>
        /// 获取非泛型枚举器
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// 获取关键文本路径字符串
        /// </summary>
        private IEnumerable<string> GetAllNodeTexts()
        {
            return GetNodeTextsRecursive(Root);
        }

        /// <summary>
        /// 递归获取所有节点文本
        /// </summary>
        private IEnumerable<string> GetNodeTextsRecursive(CataloguesTreeNode node)
        {
            if (node == null) yield break;

            // Root is walked for its children but its own text is never yielded.
            if (node != Root)
            {
                yield return node.Text;
            }

            foreach (var child in node.Children)
            {
                foreach (var text in GetNodeTextsRecursive(child))
                {
                    yield return text;
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// 字符类型为分词符的数组，字符类型为所有非分词符的数组
    /// </summary>
    [System.Serializable]
    public class CataloguesTreeNode
    {
        // 节点名称
        public string Text;
        // 优先级越小越靠前
        public int Priority;
        // 父节点
        internal CataloguesTreeNode parent;
        // 子节点列表
        private List<CataloguesTreeNode> children;
        // HashSet为分词符
        private HashSet<char> separators;
        // 只读属性
        public CataloguesTreeNode Parent => parent;
        /// <summary>
        /// Returns the live list, not a copy; CataloguesTree.Clear empties it directly.
        /// </summary>
        public List<CataloguesTreeNode> Children => children;
        /// <summary>
        /// Live set written by CataloguesTree.AddText and read by the cleanup, which prunes only
        /// nodes whose set is empty.
        /// </summary>
        public HashSet<char> Separators => separators;
        public bool IsLeaf => children.Count == 0;

        /// <summary>
        /// 初始化节点
        /// </summary>
        public CataloguesTreeNode(string text)
        {
            Text = text;
            children = new List<CataloguesTreeNode>();
            separators = new HashSet<char>();
            // int.MaxValue marks a node with no assigned position, so such nodes sort after
            // positioned siblings.
            Priority = int.MaxValue;
        }
        /// <summary>
        /// 添加子节点
        /// </summary>
        public void AddChild(CataloguesTreeNode child)
        {
            // 设置父子关系
            child.parent = this;
            // Only the parent link is overwritten; removing the child from an earlier parent's
            // list is up to the caller.
            children.Add(child);
        }

        /// <summary>
        /// 移除子节点
        /// </summary>
        public bool RemoveChild(CataloguesTreeNode child)
        {
            // CataloguesTreeNode does not override Equals, so List.Remove matches this exact
            // instance, never another node with the same text.
            if (children.Remove(child))
            {
                // A null parent marks the node as detached, which RemoveNode checks before trying
                // again.
                child.parent = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取从根节点到当前节点的完整文本路径
        /// </summary>
        public string GetFullText(bool includeSelf = true)
        {
            var sb = new System.Text.StringBuilder();
            var parts = new List<CataloguesTreeNode>();
            // 循环累加
            for (var node = includeSelf ? this : parent; node != null; node = node.parent)
            {
                parts.Add(node);
            }
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                if (i < parts.Count - 1)
                {
                    // Parts are always joined with a space before each part but the first,
                    // whatever separator AddText recorded.
                    sb.Append(' ');
                }
                sb.Append(parts[i].Text);
            }

            return sb.ToString();
        }
        /// <summary>
        /// 按优先级排序子节点
        /// </summary>
        public void SortChildrenByPriority()
        {
            // 按Priority属性排序
            children.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        }
        /// <summary>
        /// 在指定索引位置插入子节点
        /// </summary>
        public void InsertChild(int index, CataloguesTreeNode child)
        {
            // An index equal to Count is allowed and appends at the end.
            if (index < 0 || index > children.Count)
                throw new System.IndexOutOfRangeException("插入位置超出范围");

            child.parent = this;
            children.Insert(index, child);
            // 重新设置各子节点的优先级
            // 从第一个节点开始调整，插入位置之前的节点也按位置设定优先级
            for (int i = 0; i < children.Count; i++)
            {
                // Every sibling is renumbered 0 to n-1 by position: inserting at 1 into [x, y]
                // gives x 0, the new node 1, y 2.
                children[i].Priority = i;
            }
            // 设置插入节点自身优先级
            child.Priority = index;
        }
    }
}
