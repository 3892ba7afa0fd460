/*
 * Attaches values to nodes of a CataloguesTree by keeping a Dictionary keyed by node. AddText
 * builds a path in the tree and stores the value on its end node, while Add stores a value for any
 * node without touching the tree. String lookups resolve a path through the tree, trying the
 * separators recorded on nodes that already hold values. Removing a key also removes its node from
 * the tree, and Clear empties both; Count, Contains and enumeration reflect only the dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// 一个基于CataloguesTree的字典实现，允许通过层级路径访问值
    /// </summary>
    /// <typeparam name="TValue">值的类型</typeparam>
    public class CataloguesTreeDictionary<TValue> : ICollection<KeyValuePair<CataloguesTreeNode, TValue>>
    {
        /// <summary>
        /// Keys compare by node instance, since CataloguesTreeNode does not override Equals, so two
        /// nodes with the same text are separate keys.
        /// </summary>
        private Dictionary<CataloguesTreeNode, TValue> internalDictionary;
        private CataloguesTree cataloguesTree;

        /// <summary>
        /// 获取底层CataloguesTree的只读访问
        /// </summary>
        public CataloguesTree Tree => cataloguesTree;

        /// <summary>
        /// 初始化字典
        /// </summary>
        public CataloguesTreeDictionary()
        {
            internalDictionary = new Dictionary<CataloguesTreeNode, TValue>();
            cataloguesTree = new CataloguesTree();
        }

        /// <summary>
        /// 添加节点和值到字典
        /// </summary>
        /// <param name="key">节点键</param>
        /// <param name="value">关联的值</param>
        public void Add(CataloguesTreeNode key, TValue value)
        {
            if (key == null) throw new System.ArgumentNullException(nameof(key));
            // Dictionary.Add throws on a key already present; the node is not checked against this
            // tree.
            internalDictionary.Add(key, value);
        }

        /// <summary>
        /// 通过路径添加文本和值
        /// </summary>
        /// <param name="text">文本路径</param>
        /// <param name="separator">分隔符</param>
        /// <param name="value">关联的值</param>
        /// <returns>创建的节点</returns>
        public CataloguesTreeNode AddText(string text, char separator, TValue value)
        {
            var node = cataloguesTree.AddText(text, separator);
            // Assignment overwrites, so AddText("a/b", '/', 1) then AddText("A/B", '/', 2) reach
            // the same node, which ends with value 2.
            internalDictionary[node] = value;
            return node;
        }

        /// <summary>
        /// 获取或设置指定节点关联的值
        /// </summary>
        public TValue this[CataloguesTreeNode node]
        {
            get => internalDictionary[node];
            set => internalDictionary[node] = value;
        }

        /// <summary>
        /// 获取或设置与指定路径关联的值
        /// </summary>
        public TValue this[string textPath]
        {
            get
            {
                var node = FindNodeByPath(textPath);
                // A path may lead to a node that holds no value, such as an intermediate one, and
                // that also throws.
                if (node != null && internalDictionary.ContainsKey(node))
                {
                    return internalDictionary[node];
                }
                throw new System.Collections.Generic.KeyNotFoundException($"找不到与文本 '{textPath}' 关联的节点");
            }
            set
            {
                var node = FindNodeByPath(textPath);
                // The setter can give a value to any node already on a path, intermediate ones
                // included, but never creates a path.
                if (node != null)
                {
                    internalDictionary[node] = value;
                }
                else
                {
                    throw new System.Collections.Generic.KeyNotFoundException($"找不到与文本 '{textPath}' 关联的节点");
                }
            }
        }

        /// <summary>
        /// The node at the end of a full path from Root, split by a separator that AddText
        /// recorded on a node holding a value (a space when there is none).
        /// </summary>
        private CataloguesTreeNode FindNodeByPath(string textPath)
        {
            // Each distinct separator seen on keys is tried in order of first appearance, and the
            // first path found wins: with keys added via '/' and '.', "a/b" tries '/' first. With
            // no keys at all, only a space is tried.
            return internalDictionary.Keys.SelectMany(k => k.Separators).DefaultIfEmpty(' ').Distinct()
                .Select(separator => cataloguesTree.FindNodeByPath(textPath, separator)).FirstOrDefault(n => n != null);
        }

        /// <summary>
        /// 确定字典是否包含指定节点的值
        /// </summary>
        public bool ContainsKey(CataloguesTreeNode node)
        {
            return internalDictionary.ContainsKey(node);
        }

        /// <summary>
        /// 尝试获取与指定节点关联的值
        /// </summary>
        public bool TryGetValue(CataloguesTreeNode node, out TValue value)
        {
            return internalDictionary.TryGetValue(node, out value);
        }

        /// <summary>
        /// 移除与指定节点关联的值
        /// </summary>
        public bool Remove(CataloguesTreeNode node)
        {
            if (node == null) return false;

            bool removed = internalDictionary.Remove(node);
            if (removed)
            {
                // 值被移除后，同时从树中移除节点
                cataloguesTree.RemoveNode(node);
            }
            return removed;
        }

        // 实现ICollection<KeyValuePair<CataloguesTreeNode, TValue>>
        public int Count => internalDictionary.Count;

        public bool IsReadOnly => false;

        public void Add(KeyValuePair<CataloguesTreeNode, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            internalDictionary.Clear();
            // The tree is cleared as well, so nodes returned earlier no longer belong to it.
            cataloguesTree.Clear();
        }

        public bool Contains(KeyValuePair<CataloguesTreeNode, TValue> item)
        {
            // The pair matches only when the key is present and its value is equal under the
            // default equality for TValue.
            return ((IDictionary<CataloguesTreeNode, TValue>)internalDictionary).Contains(item);
        }
        public void CopyTo(KeyValuePair<CataloguesTreeNode, TValue>[] array, int arrayIndex)
        {
            ((IDictionary<CataloguesTreeNode, TValue>)internalDictionary).CopyTo(array, arrayIndex);
        }
        public bool Remove(KeyValuePair<CataloguesTreeNode, TValue> item)
        {
            // A key is removed only when its stored value also equals the given one.
            return Contains(item) && Remove(item.Key);
        }
        public IEnumerator<KeyValuePair<CataloguesTreeNode, TValue>> GetEnumerator()
        {
            return ((IDictionary<CataloguesTreeNode, TValue>)internalDictionary).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
