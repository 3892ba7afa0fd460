/*
 * Stores strings as a character trie in which each TrieNode keeps its children by character, a
 * parent link and an end-of-word flag. Trie wraps a root node, walks a prefix with FindNode, and
 * answers exact-word, prefix and completion queries from the node reached. A node rebuilds its
 * word by climbing parents, and SearchEnd lists completions breadth-first below a node.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    public class TrieNode
    {
        public TrieNode Parent { get; private set; }
        public char Charactor { get; private set; }
        public Dictionary<char, TrieNode> Children { get; private set; }
        public bool IsEndOfWord { get; set; }

        public TrieNode(TrieNode parent)
        {
            Parent = parent;
            Children = new Dictionary<char, TrieNode>();
            IsEndOfWord = false;
        }

        public void Insert(string word)
        {
            TrieNode current = this;
            foreach (char c in word)
            {
                if (!current.Children.ContainsKey(c))
                {
                    current.Children[c] = new TrieNode(current);
                    // Only nodes created here get a character; the root keeps the default one.
                    current.Children[c].Charactor = c;
                }
                current = current.Children[c];
            }
            // An empty word marks the node Insert was called on itself as a word end.
            current.IsEndOfWord = true;
        }

        /// <summary>
        /// Shared by every node, so each ToString call clears it before building.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        IEnumerable<TrieNode> BackToRootNode()
        {
            var node = this;
            while (node != null)
            {
                yield return node;
                node = node.Parent;
            }
        }

        public override string ToString()
        {
            sb.Clear();
            // Ancestors come leaf-first, so reversing gives root-first order; the root is skipped
            // because it carries no character, e.g. the node reached by "cat" returns "cat".
            foreach (var item in BackToRootNode().Reverse())
                if (item.Parent != null)
                    sb.Append(item.Charactor);
            return sb.ToString();
        }

        public IEnumerable<TrieNode> SearchEnd()
        {
            Queue<TrieNode> queue = new Queue<TrieNode>();
            //  队列内只保存不为空的值
            foreach (var item in Children.Select(a => a.Value))
                queue.Enqueue(item);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (item == null)
                    continue;
                // The search does not descend below a word end, so with "car" and "cart" stored
                // only "car" is returned; the start node itself is never returned.
                if (item.IsEndOfWord)
                    yield return item; // 找到补完的结尾
                else
                {
                    //  检索补全
                    foreach (var newItem in item.Children.Select(a => a.Value))
                        queue.Enqueue(newItem);
                }
            }
        }
    }

    public class Trie
    {
        private readonly TrieNode _root = new TrieNode(null); // 根节点

        // 插入单词
        public void Insert(string word)
        {
            _root.Insert(word);
        }

        // 搜索完整单词
        public bool Search(string word)
        {
            TrieNode node = FindNode(word);
            return node != null && node.IsEndOfWord;
        }

        // 是否存在以前缀开头的单词
        public bool StartsWith(string prefix)
        {
            // True for any stored prefix: after inserting "cat", StartsWith("ca") is true while
            // Search("ca") is false; an empty prefix finds the root.
            return FindNode(prefix) != null;
        }

        public IEnumerable<TrieNode> CompletionStart(string prefix)
        {
            TrieNode node = FindNode(prefix);
            // An unknown prefix gives an empty sequence.
            if (node == null)
                yield break;
            foreach (var item in node.SearchEnd())
                yield return item;
        }

        // 辅助方法：根据字符串找到最后一个节点
        private TrieNode FindNode(string str)
        {
            TrieNode current = _root;
            foreach (char c in str)
            {
                if (!current.Children.TryGetValue(c, out TrieNode next))
                {
                    return null;
                }
                current = next;
            }
            return current;
        }
    }
}
