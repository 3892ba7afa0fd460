/*
 * Keeps a list of gradient points ordered by x and, given a position, returns a value blended
 * between the two points that bracket it. Add maintains the order, Clear and Remove keep at least
 * one point in the list, and Get clamps positions outside the range to the end values. The blend
 * itself belongs to each typed subclass through GetAdjacentGradientMixWithWeight, which can draw
 * on the per-point weights held in GradientPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/* 梯度权重
 * 用来处理带有一定权重偏斜的梯度，以便在渐变列表的非线性的情况下
 * 我们可以初始的访问控制梯度的变化过程
 */
namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// 梯度的基础抽象
    /// </summary>
    /// <typeparam name="T">该梯度值的类型</typeparam>
    [Serializable]
    public abstract class GradientWeight<T> : IList<GradientPoint<T>>
    {
        /// <summary>
        /// Sorted ascending by x only when filled through Add; the explicit IList indexer and
        /// Insert write positions directly and do not keep the order.
        /// </summary>
        [SerializeField]
        private List<GradientPoint<T>> gradientList = new List<GradientPoint<T>>();

        public int Count => gradientList.Count;

        bool ICollection<GradientPoint<T>>.IsReadOnly => false;

        GradientPoint<T> IList<GradientPoint<T>>.this[int index] { get => gradientList[index]; set => gradientList[index] = value; }

        int IList<GradientPoint<T>>.IndexOf(GradientPoint<T> item) { return gradientList.IndexOf(item); }

        void IList<GradientPoint<T>>.Insert(int index, GradientPoint<T> item) { gradientList.Insert(index, item); }

        void IList<GradientPoint<T>>.RemoveAt(int index) { gradientList.RemoveAt(index); }

        /// <summary>
        /// Appends when the list is empty or the new x is past the last point. Otherwise it
        /// replaces the point with the same x (within float.Epsilon) or inserts before the first
        /// larger x. With points at 0 and 1, adding 0.5 lands at index 1.
        /// </summary>
        public void Add(GradientPoint<T> item)
        {
            if (gradientList.Count <= 0)
                gradientList.Add(item);
            else if (gradientList[Math.Max(gradientList.Count - 1, 0)].x < item.x)
                gradientList.Add(item);
            else
            {
                for (int i = 0; i < gradientList.Count; i++)
                {
                    if (Math.Abs(gradientList[i].x - item.x) <= float.Epsilon)
                    {
                        gradientList[i] = item;
                        return;
                    }

                    if (gradientList[i].x > item.x)
                    {
                        gradientList.Insert(i, item);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 清空当前的梯度信息，并将默认梯度值设置到列表中
        /// </summary>
        public void Clear()
        {
            gradientList.Clear();
            // Get reads gradientList[0], so the list is refilled with one default point at x=0
            // rather than left empty.
            gradientList.Add(new GradientPoint<T>(0));
        }

        /// <summary>
        /// 判断梯度列表是否具有某个梯度点
        /// </summary>
        /// <param name="item">要查询的梯度点</param>
        public bool Contains(GradientPoint<T> item)
        {
            // Matches on x alone, so a point with the same x but a different value or different
            // weights still counts as present.
            return gradientList.Where(a => a.x == item.x).Any();
        }

        public void CopyTo(GradientPoint<T>[] array, int arrayIndex) { gradientList.CopyTo(array, arrayIndex); }

        /// <summary>
        /// 移除当前梯度信息中的，符合输入参数的梯度点信息
        /// </summary>
        /// <param name="item">要移除的梯度点信息</param>
        public bool Remove(GradientPoint<T> item)
        {
            // List.Remove compares the struct field by field, so unlike Contains it needs x, y and
            // Weight all to match.
            bool removed = gradientList.Remove(item);
            if (removed && gradientList.Count <= 0)
                gradientList.Add(new GradientPoint<T>(0));
            return removed;
        }

        public IEnumerator<GradientPoint<T>> GetEnumerator() { return gradientList.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return gradientList.GetEnumerator(); }

        /// <summary>
        /// 获取梯度点中接近x的区域的属性值
        /// </summary>
        /// <param name="x">当前谈到的值</param>
        public T Get(float x)
        {
            // Positions outside the first and last x return the end values unchanged.
            if (x <= gradientList[0].x)
                return gradientList[0].y;
            else if (x >= gradientList[gradientList.Count - 1].x)
                return gradientList[gradientList.Count - 1].y;
            else
            {
                var left = 0;
                // left tracks the last point whose x is below the query, and the first point at or
                // above the query closes the pair. With points at 0 and 2, a query of 0.5 gives
                // left 0, i 1 and wx 0.25.
                for (var i = 0; i < gradientList.Count; i++)
                {
                    if (x > gradientList[i].x)
                        left = i;
                    else
                    {
                        if (left == i)
                            return default(T);

                        var wx = (x - gradientList[left].x) / (gradientList[i].x - gradientList[left].x);

                        return GetAdjacentGradientMixWithWeight(gradientList[left], gradientList[i], wx);
                    }
                }

                return default(T);
            }
        }

        /// <summary>
        /// Returns the index of the first point whose x is strictly greater than value, or the last
        /// index if there is none. With points at 0, 1 and 2, a value of 1 gives 2.
        /// </summary>
        public int GetIndex(float value)
        {
            for (int i = 0; i < gradientList.Count; i++)
                if (value < gradientList[i].x) return i;
            return gradientList.Count - 1;
        }

        /// <summary>
        /// 获取一个平滑过渡值
        /// </summary>
        /// <param name="edge0">开始位置</param>
        /// <param name="edge1">结束位置</param>
        /// <param name="x">当前进度</param>
        /// <param name="k">权重</param>
        public float GetSmoothstep(float edge0, float edge1, float x, float k)
        {
            // Maps x into 0..1 between the edges and raises it to the power k. k=1 stays linear,
            // k=2 turns 0.5 into 0.25, and k below 1 rises early.
            x = Mathf.Clamp01((x - edge0) / (edge1 - edge0));
            return Mathf.Pow(x, k);
        }

        public float GetSmoothstep(float x, float k) { return GetSmoothstep(0, 1, x, k); }

        /// <summary>
        /// value is the fraction of the way from point1 to point2, from 0 to 1.
        /// </summary>
        protected internal abstract T GetAdjacentGradientMixWithWeight(GradientPoint<T> point1, GradientPoint<T> point2, float value);

        /// <summary>
        /// 范围属性
        /// </summary>
        public Vector2 GetRange()
        {
            // Gives (smallest x, largest x); on an empty list the seed values come back unchanged.
            var range = new Vector2(float.MaxValue, float.MinValue);
            foreach (var item in gradientList)
            {
                if (item.x < range.x) range.x = item.x;
                if (item.x > range.y) range.y = item.x;
            }
            return range;
        }
    }

    /// 可查询点类
    /// <summary>
    /// 梯度点的类
    /// </summary>
    /// <typeparam name="K">储存的类型</typeparam>
    [Serializable]
    public struct GradientPoint<K> : IComparable<float>
    {
        /// <summary>
        /// 获取插值得数值
        /// </summary>
        [SerializeField]
        public float x;

        /// <summary>
        /// y，将参数坐标转换为x处插值得值
        /// </summary>
        [SerializeField]
        public K y;

        /// <summary>
        /// 获取权重值
        /// </summary>
        [SerializeField]
        public Vector2 Weight;

        /// <summary>
        /// WeightPrev and WeightNext are stored in Weight.x and Weight.y.
        /// </summary>
        public float WeightPrev { get => Weight.x; set => Weight.x = value; }

        public float WeightNext { get => Weight.y; set => Weight.y = value; }

        public GradientPoint(float x = 0, K y = default(K), float pWeight = 1, float nWeight = 1)
        {
            this.x = x;
            this.y = y;
            // Negative weights are clamped to zero.
            Weight = new Vector2(Mathf.Max(0, pWeight), Mathf.Max(0, nWeight));
        }

        public int CompareTo(float other) { return x.CompareTo(other); }

        public override int GetHashCode() { return y.GetHashCode(); }

        /// <summary>
        /// 获取下一个点的平均权重衰减值
        /// </summary>
        /// <param name="next">下一个点</param>
        /// <param name="nextWeight">下一个点本身的权重</param>
        public float GetAdjacentRatioWeight(GradientPoint<K> next, out float nextWeight)
        {
            // nextWeight is the next point's share of the two facing weights. The epsilon floor
            // keeps the division defined when both weights are zero, which yields 1 for this point
            // and 0 for the next.
            nextWeight = next.WeightPrev / Mathf.Max(WeightNext + next.WeightPrev, float.Epsilon);
            var destWeight = 1 - nextWeight;
            // Rescales so the larger share becomes 1 and the smaller becomes their ratio. With
            // WeightNext 1 and next.WeightPrev 3, the shares 0.25 and 0.75 become 1/3 and 1.
            if (nextWeight > destWeight)
            {
                destWeight = destWeight / nextWeight;
                nextWeight = 1;
            }
            else if (destWeight > nextWeight)
            {
                nextWeight = nextWeight / destWeight;
                destWeight = 1;
            }
            else
            {
                destWeight = 1;
                nextWeight = 1;
            }
            return destWeight;
        }

        /// <summary>
        /// 获取下一个点的平均权重分布
        /// </summary>
        /// <param name="next">下一个点</param>
        /// <param name="nextWeight">下一个点本身的权重</param>
        public float GetAdjacentRarioSimpleWeight(GradientPoint<K> next, out float nextWeight)
        {
            // The two shares sum to 1; weights 1 and 3 return 0.25 with nextWeight 0.75.
            nextWeight = next.WeightPrev / Mathf.Max(WeightNext + next.WeightPrev, float.Epsilon);
            return 1 - nextWeight;
        }
    }
}
