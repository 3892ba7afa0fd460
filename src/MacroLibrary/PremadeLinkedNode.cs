/*
 * Abstract doubly linked chain of validation nodes, placed by comparing each node's
 * required-argument count, limitMark. A subclass calls Init to set its counts, links nodes with
 * AddNode and implements Authenticate. Matching walks the whole chain from its head; for each
 * node, Check first counts non-null arguments and stores them in formalParameter, then
 * Authenticate receives them. Enumeration always starts from the head, found by following previous
 * links from whichever node it is called on.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// 一个无法使用的链表结构形式，过于冗余性能不佳
    /// </summary>
    [Obsolete]
    public abstract class PremadeLinkedNode : IEnumerable<PremadeLinkedNode>
    {
        /// <summary>
        /// Holds the last argument array that passed Check on this node; Init resets it to null.
        /// </summary>
        public object[] formalParameter;
        //parameter 指示形参数量
        private int arrayCount;
        //mark 指示必要形参数量，影响节点执行的正确性
        private int limitMark;
        public int ArrayCount => arrayCount;
        public int LimitMark => limitMark;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="maxParasCount">认证进行所需要的最大形参数量，为小于1的值统一视为0</param>
        /// <param name="limit">所需的正确认证的最少形参数量，结构中的每个认证节点都应该有这样的字段，为小于1的值统一视为0</param>
        protected void Init(int maxParasCount, int limit)
        {
            //赋值
            formalParameter = null;
            //防御处理
            arrayCount = ExtendType.Max0(maxParasCount);
            limitMark = ExtendType.Max0(limit);
        }

        /// <summary>
        /// 添加子节点，支持树形结构。
        /// </summary>
        /// <param name="node">子节点</param>
        /// <exception cref="ArgumentNullException">如果node为null</exception>
        /// <exception cref="Exception">如果试图将已经处于完整链路的节点添加到链表中，这会导致复杂的引用关系</exception>
        /// <exception cref="ArgumentOutOfRangeException">如果试图将与本身参数数量不对等的节点添加到链表中</exception>
        public void AddNode(PremadeLinkedNode node)
        {
            if (node == null) throw new ArgumentNullException("不能将一个无效引用作为签名树退化");
            // Only a node with both links set is refused; a node with just one link set passes
            // this check.
            if (node.next != null && node.previous != null) throw new Exception("无法穿插一个处于完整链路中的节点，这会带来复杂的引用");
            // Nodes must share the same maximum argument count, while limitMark may differ and
            // decides placement.
            if (!(node.arrayCount == arrayCount)) throw new ArgumentOutOfRangeException("不允许使形参数量不对等的节点进行配对");
            this.AddNode(node, false);
        }

        /// <summary>
        /// The state flag records the direction of the previous step, false meaning toward
        /// previous, and the public call starts it at false. A node whose limitMark is at least
        /// this one's therefore goes directly after this node, between it and its old next. A
        /// smaller one walks back through previous links until it meets a node whose limitMark it
        /// equals or exceeds, and is placed right after that node, or it becomes the new head.
        /// Example: in chain A(1)-B(3)-C(5), adding N(2) at C walks to B, then A, giving A-N-B-C.
        /// </summary>
        private void AddNode(PremadeLinkedNode node, bool state = false)
        {
            bool check = node.limitMark >= this.limitMark;
            PremadeLinkedNode tempNode = null;
            if (check)
            {
                if (next == null)
                {
                    this.next = node;
                    node.previous = this;
                    return;
                }
                tempNode = this.next;
            }
            else
            {
                if (previous == null)
                {
                    this.previous = node;
                    node.next = this;
                    return;
                }
                tempNode = this.previous;
            }
            //此方向递归
            if (state == check)
            {
                tempNode.AddNode(node, check);
                return;
            }
            //postValue >= limitMark，要插在后面，将后一位与backwardNode交换，更好地做文档树维护
            else if (check)
            {
                // Splices node between this and its old next; tempNode is non-null here, because
                // the next == null case returned above.
                tempNode = this.next;
                this.next = node;
                node.previous = this;
                node.next = tempNode;
                tempNode.previous = node;
            }
            //preValue < limitMark，要插在前面，将前一位与frontNode交换
            else
            {
                // Mirror splice between this and its old previous, which is non-null for the same
                // reason.
                tempNode = this.previous;
                this.previous = node;
                node.next = this;
                node.previous = tempNode;
                tempNode.next = node;
            }
        }

        /// <summary>
        /// 缝合链条
        /// </summary>
        public void RemoveNode()
        {
            // Joins the neighbors around this node but leaves this node's own previous and next as
            // they were; clear them before adding it again, since AddNode refuses a node with both
            // links set.
            if (next != null) next.previous = previous;
            if (previous != null) previous.next = next;
        }

        /// <summary>
        /// 通过此签名节点中的数据进行验证
        /// </summary>
        /// <param name="param">验证数据</param>
        /// <returns>是否通过验证</returns>
        public bool Check(int checkCount, params object[] param)
        {
            // Example: with limitMark 2, checkCount 3 and arguments (a, null, b), two values are
            // non-null, so the check passes and stores the array; checkCount 1 fails at once.
            if (checkCount < limitMark) return false;
            int nonnullCount = 0;
            foreach (object o in param)
            {
                if (o != null) nonnullCount++;
            }
            if (nonnullCount >= limitMark)
            {
                formalParameter = param;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据节点中的认证正则对给定数据进行匹配
        /// </summary>
        /// <param name="param">验证数据</param>
        /// <returns>是否通过匹配</returns>
        public bool Matching(int checkCount, params object[] param)
        {
            // Iterates the whole chain from its head, not from this node. Each node's Check is
            // paired with its own Authenticate, and the first node that passes ends the search.
            foreach (PremadeLinkedNode node in this)
            {
                // A node whose Check passes keeps the arguments in formalParameter even if its
                // Authenticate then fails.
                if (node.Check(checkCount, param) && node.Authenticate(param)) return true;
            }
            return false;
        }

        /// <summary>
        /// 以本节点为头节点，构建一个List集合
        /// </summary>
        /// <returns>以当前节点为头节点构建集合，不会前往当前节点的前节点组成后续集合</returns>
        public List<PremadeLinkedNode> ToList()
        {
            // A do-while loop, so this node is always included, even when it has no next.
            List<PremadeLinkedNode> result = new List<PremadeLinkedNode>();
            var node = this;
            do
            {
                result.Add(node);
                node = node.next;
            }
            while (node != null);
            return result;
        }

        /// <summary>
        /// 构建一组结点
        /// </summary>
        public List<PremadeLinkedNode> ToFullList()
        {
            List<PremadeLinkedNode> result = new List<PremadeLinkedNode>();
            foreach (var item in this)
            {
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// 返回一个链表内结点的迭代器
        /// </summary>
        public IEnumerator<PremadeLinkedNode> GetEnumerator()
        {
            // Rewinds to the head first, so every node in the chain is visited whatever node
            // enumeration starts from; ToFullList and Matching rely on this.
            var node = this;
            while (node.previous != null)
            {
                node = node.previous;
            }
            do
            {
                yield return node;
                node = node.next;
            }
            while (node != null);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public PremadeLinkedNode previous = null;
        public PremadeLinkedNode next = null;
        protected abstract bool Authenticate(object[] param);
    }
}
