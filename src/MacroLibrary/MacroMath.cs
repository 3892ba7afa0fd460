using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using DranoBex.Runtime.Type.Enum;

namespace DranoBex.Runtime.MacroLibrary
{
    public static class MacroMath
    {
        #region 数值
        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        // Euler angles come in 0..360; the angle is first moved into -180..180 so that limits such
        // as -85..85 apply to it: 350 becomes -10, 100 becomes 85.
        public static float ClampAngle(float angle, float min, float max)
        {
            angle %= 360f;
            if (angle > 180f) angle -= 360f;
            else if (angle < -180f) angle += 360f;
            return angle < min ? min : angle > max ? max : angle;
        }

        // Where k lies between min and max, as 0..1 (clamped); equal bounds give 0.
        public static float LinearStep(float min, float max, float k)
        {
            if (max == min) return 0f;
            var t = (k - min) / (max - min);
            return t < 0f ? 0f : t > 1f ? 1f : t;
        }

        // Positive modulo: PMod(-1, 4) is 3.
        public static int PMod(int value, int modulus)
        {
            var r = value % modulus;
            return r < 0 ? r + modulus : r;
        }

        static readonly System.Random random = new System.Random();

        public static float RandomFloat(float min, float max)
        {
            return (float)(min + random.NextDouble() * (max - min));
        }

        // The element at index in enumeration order; a negative index counts from the end.
        public static T LandedIndex<T>(IEnumerable<T> collection, int index)
        {
            var count = collection.Count();
            return collection.ElementAt(index < 0 ? PMod(index, count) : index);
        }

        // Sorted list: the index of an element equal to key (found), else of the neighbour whose
        // selector value is nearest to key's.
        public static int FindClosestIndexByBinarySearch<T>(IList<T> list, T key, out bool found, Func<T, double> selector, IComparer<T> comparer)
        {
            int lo = 0, hi = list.Count - 1;
            while (lo <= hi)
            {
                var mid = lo + (hi - lo) / 2;
                var c = comparer.Compare(list[mid], key);
                if (c == 0)
                {
                    found = true;
                    return mid;
                }
                if (c < 0) lo = mid + 1;
                else hi = mid - 1;
            }
            found = false;
            if (lo >= list.Count) return Math.Max(list.Count - 1, 0);
            if (lo == 0) return 0;
            var k = selector(key);
            return Math.Abs(selector(list[lo]) - k) < Math.Abs(k - selector(list[lo - 1])) ? lo : lo - 1;
        }
        #endregion

        #region 位与枚举
        public static bool GetEnumIndex(int value, int index) => (value & (1 << index)) != 0;
        public static void SetEnumIndex(ref int value, int index) => value |= 1 << index;
        public static void ResetEnumIndex(ref int value, int index) => value &= ~(1 << index);
        public static void SetEnumIndex(ref int value, int index, bool state)
        {
            if (state) SetEnumIndex(ref value, index);
            else ResetEnumIndex(ref value, index);
        }
        public static bool GetByteState(int register, int sign) => GetEnumIndex(register, sign);
        public static void SetByteState(ref int register, int sign, bool state) => SetEnumIndex(ref register, sign, state);

        // True when a holds every bit of b; a zero b gives false (MacroEnum.CheckEnum).
        public static bool EnumGreater<T>(this T a, T b) where T : struct, Enum => MacroEnum.CheckEnum(a, b);
        // Value-returning forms of MacroEnum.SetEnum / ResetEnum.
        public static T SetEnum<T>(this T target, T value) where T : struct, Enum
        {
            MacroEnum.SetEnum(ref target, value);
            return target;
        }
        public static T ResetEnum<T>(this T target, T value) where T : struct, Enum
        {
            MacroEnum.ResetEnum(ref target, value);
            return target;
        }

        // AND/OR/XOR(odd count)/NAND/NOR/XNOR over all values; NOT is true when none is true;
        // Implication folds left to right; Equivalence is true when all values agree.
        public static bool BoolArrayComputer(BooleanOperators operators, bool[] values)
        {
            switch (operators)
            {
                case BooleanOperators.AND: return values.All(v => v);
                case BooleanOperators.OR: return values.Any(v => v);
                case BooleanOperators.NOT: return !values.Any(v => v);
                case BooleanOperators.XOR: return values.Count(v => v) % 2 == 1;
                case BooleanOperators.NAND: return !values.All(v => v);
                case BooleanOperators.NOR: return !values.Any(v => v);
                case BooleanOperators.XNOR: return values.Count(v => v) % 2 == 0;
                case BooleanOperators.Implication:
                    if (values.Length == 0) return true;
                    var result = values[0];
                    for (int i = 1; i < values.Length; i++) result = !result || values[i];
                    return result;
                case BooleanOperators.Equicalence: return values.All(v => v) || !values.Any(v => v);
                default: throw new ArgumentOutOfRangeException(nameof(operators));
            }
        }

        public static ulong MurmurFinalize(this ulong k)
        {
            k ^= k >> 33;
            k *= 0xff51afd7ed558ccdUL;
            k ^= k >> 33;
            k *= 0xc4ceb9fe1a85ec53UL;
            k ^= k >> 33;
            return k;
        }

        public static bool IsInIndexRange(this int value, int min, int max) => value >= min && value < max;
        #endregion

        #region 集合与字符串
        public static string Join<T>(this IEnumerable<T> items, Func<T, string> selector, string start, string end, string separator)
        {
            return start + string.Join(separator, items.Select(selector)) + end;
        }

        public static string ListToString(this List<string> list) => string.Join(",", list);

        // Every stride-th item starting at offset: with stride 3 and offset 1, items 1, 4, 7...
        public static IEnumerable<T> GetListGroupMember<T>(this IList<T> list, int stride, int offset)
        {
            for (int i = offset; i < list.Count; i += stride) yield return list[i];
        }

        public static IEnumerable<T> Startup<T>(this IEnumerable<T> items, T item)
        {
            yield return item;
            foreach (var other in items) yield return other;
        }

        public static IEnumerable<T> Endeavor<T>(this IEnumerable<T> first, IEnumerable<T> second) => first.Concat(second);

        // Null keys are matched exactly; a missing key or a null value gives false.
        public static bool GetValue<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> list, TKey key, out TValue value)
        {
            foreach (var pair in list)
            {
                if (!EqualityComparer<TKey>.Default.Equals(pair.Key, key)) continue;
                value = pair.Value;
                return value != null;
            }
            value = default;
            return false;
        }

        private static readonly Stack<Dictionary<string, object>> snapshotPool = new Stack<Dictionary<string, object>>();

        // Fills a pooled dictionary (keys without case, first entry of a key wins, null values
        // left out); disposing the result clears it and gives it back to the pool.
        public static IDisposable ToPooledCollect(this IEnumerable<KeyValuePair<string, object>> items, out Dictionary<string, object> collect)
        {
            Dictionary<string, object> dictionary;
            lock (snapshotPool)
                dictionary = snapshotPool.Count > 0 ? snapshotPool.Pop() : new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in items)
                if (item.Value != null) dictionary.TryAdd(item.Key, item.Value);
            collect = dictionary;
            return new PoolReturn(dictionary);
        }

        private sealed class PoolReturn : IDisposable
        {
            private Dictionary<string, object> dictionary;
            public PoolReturn(Dictionary<string, object> dictionary) => this.dictionary = dictionary;
            public void Dispose()
            {
                if (dictionary == null) return;
                dictionary.Clear();
                lock (snapshotPool) snapshotPool.Push(dictionary);
                dictionary = null;
            }
        }
        #endregion

        #region 编辑距离
        public static int LevenshteinDistance(string a, string b)
        {
            a ??= string.Empty;
            b ??= string.Empty;
            var row = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++) row[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                int diagonal = row[0];
                row[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int above = row[j];
                    row[j] = Math.Min(Math.Min(above, row[j - 1]) + 1, diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return row[b.Length];
        }

        // The item whose selected name is nearest to label; distance and index (its position)
        // describe it. An empty sequence gives default, int.MaxValue and -1.
        public static T LevenshteinDistance<T>(this IEnumerable<T> items, string label, Func<T, string> selector, out int distance, out int index)
        {
            return Nearest(items, new[] { label }, selector, out distance, out index);
        }

        // The transform whose name is nearest to any of the labels.
        public static Transform LevenshteinDistance(this IEnumerable<Transform> items, IEnumerable<string> labels, out int distance, out int index)
        {
            return Nearest(items, labels, t => t.name, out distance, out index);
        }

        private static T Nearest<T>(IEnumerable<T> items, IEnumerable<string> labels, Func<T, string> selector, out int distance, out int index)
        {
            var labelList = labels as IList<string> ?? labels.ToList();
            T best = default;
            distance = int.MaxValue;
            index = -1;
            int i = 0;
            foreach (var item in items)
            {
                var name = selector(item);
                foreach (var label in labelList)
                {
                    var d = LevenshteinDistance(name, label);
                    if (d >= distance) continue;
                    distance = d;
                    index = i;
                    best = item;
                }
                i++;
            }
            return best;
        }
        #endregion

        #region Vector3 与 Rect
        public static Vector3 Mul(this Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Div(this Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static Vector3 Add(this Vector3 a, Vector3 b) => a + b;
        public static Vector3 Abs(this Vector3 a) => new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
        // Square root of each component that keeps its sign, so negative components give no NaN.
        public static Vector3 SqrtSafety(this Vector3 a) => new Vector3(SignedSqrt(a.x), SignedSqrt(a.y), SignedSqrt(a.z));
        private static float SignedSqrt(float v) => Math.Sign(v) * (float)Math.Sqrt(Math.Abs(v));
        public static Vector3 Reversal(this Vector3 a) => -a;
        public static Vector3 Clamp(this Vector3 a, Vector3 min, Vector3 max)
        {
            return new Vector3(Math.Clamp(a.x, min.x, max.x), Math.Clamp(a.y, min.y, max.y), Math.Clamp(a.z, min.z, max.z));
        }
        public static float Distance(this Vector3 a, Vector3 b) => Vector3.Distance(a, b);

        // The overlap of two rects; rects that do not overlap give a rect of zero width or height.
        public static Rect Intersect(this Rect a, Rect b)
        {
            float xMin = Math.Max(a.xMin, b.xMin), yMin = Math.Max(a.yMin, b.yMin);
            return new Rect(xMin, yMin, Math.Max(0f, Math.Min(a.xMax, b.xMax) - xMin), Math.Max(0f, Math.Min(a.yMax, b.yMax) - yMin));
        }
        public static bool IsEmpty(this Rect rect) => rect.width <= 0f || rect.height <= 0f;
        #endregion
    }
}
