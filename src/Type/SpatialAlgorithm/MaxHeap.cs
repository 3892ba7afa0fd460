/*
 * A binary max-heap kept in a List in level order: the children of i sit at 2i+1 and 2i+2, and its
 * parent at (i-1)/2. Add appends and sifts up; removals move the last element into the hole,
 * shrink the list, then sift up or down to restore order. The indexer, IndexOf and Contains expose
 * the raw list, which is heap order, not sorted order, and an index holds only until the next
 * change. Ordering uses CompareTo, while Contains and IndexOf use the list's equality.
 */
using System;
using System.Collections.Generic;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    /// <summary>
    /// 大顶堆实现，支持随机访问和查找任意索引位置的元素
    /// 
    /// 支持方法列表:
    /// - Count: 堆中元素的数量
    /// - Capacity: 堆的容量
    /// - Add(T item): 添加元素到堆中
    /// - RemoveTop(): 移除并返回堆顶元素
    /// - RemoveAt(int index): 移除并返回指定索引位置的元素
    /// - Remove(T item): 移除指定值的第一个匹配元素
    /// - Peek(): 查看堆顶元素但不移除
    /// - Clear(): 清空堆
    /// - Contains(T item): 判断堆中是否包含指定元素
    /// - IndexOf(T item): 获取指定元素的索引位置
    /// - this[int index]: 通过索引访问堆中的元素（类似数组访问）
    /// </summary>
    public class MaxHeap<T> where T : IComparable<T>
    {
        private readonly List<T> m_Heap;

        // 构造方法,指定容量
        public MaxHeap(int capacity)
        {
            this.m_Heap = new List<T>(capacity);
        }
        // 构造方法
        public MaxHeap()
        {
            this.m_Heap = new List<T>();
        }

        /// <summary>
        /// 堆中元素的数量
        /// </summary>
        public int Count => m_Heap.Count;

        /// <summary>
        /// 堆的容量
        /// </summary>
        public int Capacity { get => m_Heap.Capacity; set => m_Heap.Capacity = value; }

        /// <summary>
        /// 通过索引访问堆中的元素，支持随机访问
        /// </summary>
        public T this[int index] => m_Heap[index];

        /// <summary>
        /// 向堆中添加元素，时间复杂度: O(log n)
        /// </summary>
        /// <param name="item">要添加的元素</param>
        public void Add(T item)
        {
            m_Heap.Add(item);
            // The new item starts at the last slot and rises while it is greater than its parent.
            HeapifyUp(m_Heap.Count - 1);
        }

        /// <summary>
        /// 移除并返回堆顶元素，时间复杂度: O(log n)
        /// </summary>
        /// <returns>堆顶元素</returns>
        public T RemoveTop()
        {
            if (m_Heap.Count == 0)
            {
                throw new InvalidOperationException("堆为空，无法执行RemoveTop操作");
            }

            T maxValue = m_Heap[0];
            int lastIndex = m_Heap.Count - 1;

            // 将最后一个元素移到堆顶
            m_Heap[0] = m_Heap[lastIndex];
            // With one element, lastIndex is 0: the top is copied onto itself and removed, and
            // HeapifyDown on the empty list finds no children and stops.
            m_Heap.RemoveAt(lastIndex);

            // 从上往下调整，保持大顶堆性质
            HeapifyDown(0);

            return maxValue;
        }

        /// <summary>
        /// 移除并返回指定索引位置的元素，时间复杂度: O(log n)
        /// </summary>
        /// <param name="index">要移除的元素在堆中的索引</param>
        /// <returns>被移除的元素</returns>
        public T RemoveAt(int index)
        {
            if (index < 0 || index >= m_Heap.Count)
            {
                throw new ArgumentOutOfRangeException("索引越界");
            }

            T valueToRemove = m_Heap[index];
            int lastIndex = m_Heap.Count - 1;

            // 如果要移除的是最后一个元素，直接移除
            if (index == lastIndex)
            {
                // Dropping the last slot leaves every parent and child pair unchanged, so no
                // adjustment is needed.
                m_Heap.RemoveAt(index);
                return valueToRemove;
            }

            // 如果要移除的是堆顶元素，使用RemoveTop
            if (index == 0)
            {
                // The top has no parent, so only a downward sift applies, which RemoveTop already
                // does.
                return RemoveTop();
            }

            // 将最后一个元素放到要移除的位置
            m_Heap[index] = m_Heap[lastIndex];
            m_Heap.RemoveAt(lastIndex);

            // 由于最后一个元素可能是一个较大的值，需要决定是向上还是向下调整
            int parentIndex = GetParentIndex(index);

            // 如果父节点存在且新值大于父节点值，需要向上调整
            if (IsGreaterThan(index, parentIndex))
            {
                // For [10, 5, 9, 4, 3, 8], removing index 4 moves 8 there; its parent at index 1
                // holds 5, and 8 > 5, so it rises to give [10, 8, 9, 4, 5]. Otherwise it may be
                // smaller than its new children and sinks.
                HeapifyUp(index);
            }
            else
            {
                HeapifyDown(index);
            }

            return valueToRemove;
        }

        /// <summary>
        /// 移除指定元素值的第一个匹配项
        /// </summary>
        /// <param name="item">要移除的元素值</param>
        /// <returns>如果找到并移除了元素则为true，否则为false</returns>
        public bool Remove(T item)
        {
            // IndexOf is a linear scan, so this is O(n) before the O(log n) removal, and it takes
            // the first equal item in list order.
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 查看堆顶元素但不移除
        /// </summary>
        /// <returns>堆顶元素</returns>
        public T Peek()
        {
            if (m_Heap.Count == 0)
            {
                throw new InvalidOperationException("堆为空，无法执行Peek操作");
            }

            return m_Heap[0];
        }

        /// <summary>
        /// 清空堆
        /// </summary>
        public void Clear()
        {
            m_Heap.Clear();
        }

        /// <summary>
        /// 检查堆中是否包含指定元素
        /// </summary>
        /// <param name="item">要检查的元素</param>
        /// <returns>如果堆中包含该元素则为true，否则为false</returns>
        public bool Contains(T item)
        {
            return m_Heap.Contains(item);
        }

        /// <summary>
        /// 查找元素在堆中的索引位置
        /// </summary>
        /// <param name="item">要查找的元素</param>
        /// <returns>元素的索引位置，如果未找到则返回-1</returns>
        public int IndexOf(T item)
        {
            return m_Heap.IndexOf(item);
        }

        // 从下往上调整堆 - 向上调整
        private void HeapifyUp(int index)
        {
            int position = index;
            int parentIndex = GetParentIndex(position);

            // At the top, GetParentIndex(0) returns 0 because C# division truncates toward zero,
            // so the item compares with itself, the test is false and the loop ends.
            while (IsGreaterThan(position, parentIndex))
            {
                Swap(position, parentIndex);
                position = parentIndex;
                parentIndex = GetParentIndex(position);
            }
        }

        // 从上往下调整堆 - 向下调整
        private void HeapifyDown(int index)
        {
            int position = index;
            int maxIndex = index;

            while (true)
            {
                // maxIndex equals position at the start of each pass, so these are the children of
                // the element being sunk.
                int leftChildIndex = GetLeftChildIndex(maxIndex);
                int rightChildIndex = GetRightChildIndex(maxIndex);

                // 检查左子节点
                if (leftChildIndex != -1 && IsGreaterThan(leftChildIndex, maxIndex))
                {
                    maxIndex = leftChildIndex;
                }

                // 检查右子节点
                if (rightChildIndex != -1 && IsGreaterThan(rightChildIndex, maxIndex))
                {
                    // After both checks maxIndex points at the largest of parent and children;
                    // strict comparison keeps the parent in place on a tie.
                    maxIndex = rightChildIndex;
                }

                // 如果位置没有变化，说明已经调整完毕
                if (position == maxIndex)
                {
                    break;
                }

                Swap(position, maxIndex);
                position = maxIndex;
            }
        }

        // 交换两个元素的位置
        private void Swap(int indexA, int indexB)
        {
            T temp = m_Heap[indexA];
            m_Heap[indexA] = m_Heap[indexB];
            m_Heap[indexB] = temp;
        }

        // 获取父节点索引
        private int GetParentIndex(int index)
        {
            // (0 - 1) / 2 is 0, not -1, so index 0 is its own parent.
            return (index - 1) / 2;
        }

        // 获取左子节点索引
        private int GetLeftChildIndex(int index)
        {
            int leftChildIndex = index * 2 + 1;
            if (leftChildIndex >= m_Heap.Count)
            {
                // -1 signals no child within Count, which HeapifyDown tests before comparing.
                return -1;
            }
            return leftChildIndex;
        }

        // 获取右子节点索引
        private int GetRightChildIndex(int index)
        {
            int rightChildIndex = index * 2 + 2;
            if (rightChildIndex >= m_Heap.Count)
            {
                return -1;
            }
            return rightChildIndex;
        }

        // 检查是否大于
        private bool IsGreaterThan(int indexA, int indexB)
        {
            // Strictly greater only, so equal elements are never swapped during sifting.
            return m_Heap[indexA].CompareTo(m_Heap[indexB]) > 0;
        }
    }
}
