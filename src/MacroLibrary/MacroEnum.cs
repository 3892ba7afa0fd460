/*
 * Caches, for each enum type, its names, its values, a map from each value's Int64 form to its
 * position, and its lowest and highest values. Init fills this cache once, on first use from any
 * static accessor or from the constructor. The static API reads those shared arrays, so a name
 * replaced through OverrideName is seen by every later Names or NameOf call for that type. The bit
 * helpers treat the enum as flags: the generic class's overloads work on an int target, while the
 * non-generic MacroEnum widens to Int64 and writes the result back into the enum variable.
 */
#pragma warning disable 0183
#pragma warning disable 0252
#pragma warning disable 0253
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DranoBex.Runtime.MacroLibrary {
    /// <summary>
    /// Static fields of a generic class exist once per T, so each enum type keeps its own cache;
    /// instances add only the ICollection view over it.
    /// </summary>
    public class MacroEnum<T> : ICollection<T>
        where T : struct, Enum {

        /// <summary>
        /// 缓存已经初始化了
        /// </summary>
        private static bool alreadInit = false;

         /// <summary>
        /// 所有的枚举
        /// </summary>
        private static T[] valueArray = null;

        /// <summary>
        /// 所有名字
        /// </summary>
        private static string[] nameArray = null;

        /// <summary>
        /// 枚举值的<整数值,索引>字典
        /// </summary>
        private static Dictionary<long, int> enumValueDictionary = null;

        
        //不能直接用T来运算,所以只能扔到缓存里面去自动析构
        private static T _minEnum;
        private static T _maxEnum;

        /// <summary>
        /// 最低枚举
        /// </summary>
        public static T minEnum {
            get {
                // Init runs first so the cached bound is filled before it is read; minEnum works
                // the same way.
                Init();
                return _minEnum;
            }
        }

        /// <summary>
        /// 最高枚举
        /// </summary>
        public static T maxEnum {
            get {
                Init();
                return _maxEnum;
            }
        }

        #region 初始化

        public MacroEnum() {
            Init();
        }

        /// <summary>
        /// 初始化缓存
        /// </summary>
        private static void Init() {
            // Once the flag is set, later calls return at once, so the arrays are built only once
            // per enum type.
            if (alreadInit) return;

            alreadInit = true;

            // Names and values both come from the enum's own lists, which come back in the same
            // order, so index i of nameArray names valueArray[i].
            nameArray = typeof(T).GetEnumNames();
            valueArray = new T[nameArray.Length];

            //初始化缓存字典
            enumValueDictionary = new Dictionary<long, int>();

            // For an enum with no members the loop never runs, and both bounds stay default(T),
            // the zero value.
            T min = default(T), max = default(T);
            bool isFirst = true;


            //遍历初始化所有
            {
                int i = 0;
                // Each value is keyed by its Int64 form; of two names with the same value the first
                // keeps the key.
                foreach (var value in typeof(T).GetEnumValues()) {
                    T v = (T)value;
                    //缓存对应的枚举
                    valueArray[i] = v;
                    //创建缓存字典
                    var key = System.Convert.ToInt64(v);
                    if (!enumValueDictionary.ContainsKey(key))
                        enumValueDictionary.Add(key, i);
                    i++;

                    if (isFirst) {
                        isFirst = false;
                        min = max = v;
                    } else {
                        // CompareTo orders by underlying value, so for A = 2, B = -1, C = 5 the
                        // bounds end up B and C.
                        if (v.CompareTo(min) < 0) min = v;
                        if (v.CompareTo(max) > 0) max = v;
                    }
                }
            }

            _minEnum = min;
            _maxEnum = max;
        }
        #endregion

        #region API
        /// <summary>
        /// 全部枚举值(不可变,请不要用于修改内容)
        /// </summary>
        public static IEnumerable<T> Values() {
            Init();
            // Yields from the cached array one item at a time, so callers cannot write into the
            // cache through the returned sequence.
            foreach (var value in valueArray) yield return value;
        }

        /// <summary>
        /// 全部枚举名(不可变,请不要用于修改内容)
        /// </summary>
        public static IEnumerable<string> Names() {
            Init();
            foreach (var value in nameArray) yield return value;
        }

        /// <summary>
        /// 全部枚举对应值(不可变,请不要用于修改内容)
        /// </summary>
        public static IEnumerable<(string name, T value)> Enums() {
            Init();
            // Zip pairs the two arrays by position, giving each name with its value, including any
            // name changed by OverrideName.
            return nameArray.Zip(valueArray, (name, value) => (name, value));
        }

        /// <summary>
        /// 返回指定枚举在缓存中的顺序索引,如果没有在缓存中,那么返回-1
        /// </summary>
        public static int OrderIndex(T order) {
            Init();
            long key = System.Convert.ToInt64(order);
            // An undefined value, such as a combination of flags, has no key and gives -1; a value
            // whose Int64 form matches two names gives the first name's index.
            if (enumValueDictionary.TryGetValue(key, out var index)) {
                return index;
            }
            return -1;

            
        }

        /// <summary>
        /// 把一个输入的枚举拆分为多个枚举返回,如果枚举存在AA和BB那么会返回
        /// </summary>
        public static IEnumerable<T> DeconstructionEnum(T enums) {
            foreach (var value in Values()) {
                // Values() already runs Init; this walks the cached values in cache order and
                // yields each one for which MacroMath.EnumGreater(enums, value) holds.
                if (MacroMath.EnumGreater(enums, value)) yield return value;
            }
        }

        /// <summary>
        /// 返回指定枚举在缓存中的名字
        /// </summary>
        public static string NameOf(T value) {
            Init();
            // If value is not a member, OrderIndex gives -1 and indexing the array throws
            // IndexOutOfRangeException; OverrideName has the same case.
            return nameArray[OrderIndex(value)];
        }

        /// <summary>
        /// 覆盖指定枚举在缓存中的名字
        /// </summary>
        public static void OverrideName(T value, string name) {
            Init();
            // Writes into the shared cache, so the new name replaces the old one for every later
            // caller of Names, Enums and NameOf for this T.
            nameArray[OrderIndex(value)] = name;
        }
        #endregion

        //旧式API
        [Obsolete("无需显示指定缓存实例限定")]
        public IEnumerable<T> GetValues() => Values();

        /// <summary>
        /// These instance wrappers forward to the static methods and use the same cache.
        /// </summary>
        [Obsolete("无需显示指定缓存实例限定")]
        public IEnumerable<string> GetNames() => Names();

        [Obsolete("无需显示指定缓存实例限定")]
        public IEnumerable<(string name, T value)> GetEnums() => Enums();

        [Obsolete("无需显示指定缓存实例限定")]
        public int GetOrderIndex(T order) => OrderIndex(order);

        #region 关于枚举的操作
        /// <summary>
        /// 检查examineCC内的是否存在filterCC的所有枚举
        /// </summary>
        /// <returns></returns>
        public static bool CheckEnum(T examineCC, T filterCC) {
            // Convert.ToInt32 throws OverflowException for a value outside the int range, so this
            // overload fits enums whose values fit in 32 bits.
            var filter = Convert.ToInt32(filterCC);           //过滤器
            var exMask = Convert.ToInt32(examineCC) & filter;//仅保留过滤器中存在的枚举
            // Example with filter 6 (0110): examine 7 gives exMask 6 and diff 0, so true; examine
            // 2 gives exMask 2 and diff 4, so false. A filter of 0 always gives false, since
            // exMask is then 0.
            var diff = exMask ^ filter;

            return exMask > 0 && !(diff > 0);             //仅保留过滤器中存在的枚举
                                                          //检查一下是否其他数量和过滤器相同,以确保每个枚举都存在(排除A>=1 B>=1 A<=1 B<=1 )
                                                          //存在大于0的枚举
        }

        /// <summary>
        /// 在指定的枚举值里面增加某些枚举
        /// </summary>
        public static void SetEnum(ref int target, params T[] values) {
            foreach (var item in values) {
                // Each value is ORed in, so bits already set stay set and duplicate values change
                // nothing.
                target |= Convert.ToInt32(item);
            }
        }

        /// <summary>
        /// 在指定的枚举值里面增加某些枚举
        /// </summary>
        public static void SetEnum(ref int target, T value) {
            target |= Convert.ToInt32(value);
        }

        /// <summary>
        /// 在指定的枚举值里面移除某些枚举
        /// </summary>
        public static void ResetEnum(ref int target, params T[] values) {
            int input = 0;                    //计算出需要剔除的和
            foreach (var item in values) { input |= Convert.ToInt32(item); }
            // Example: target 1011 with values 0010 and 1000 gives input 1010 and leaves target
            // 0001.
            target &= ~input;        //按位取反后执行与左侧为1,右侧为0保留,右侧为1左侧为0剔除
        }

        /// <summary>
        /// 在指定的枚举值里面移除某些枚举
        /// </summary>
        public static void ResetEnum(ref int target, T value) {
            target &= ~Convert.ToInt32(value);              //按位取反后执行与左侧为1,右侧为0保留,右侧为1左侧为0剔除
        }

        /// <summary>
        /// 在指定的枚举值里面翻转某些枚举
        /// </summary>
        public static void FlipEnum(ref int target, params T[] values) {
            int input = 0;                    //计算出需要剔除的和
            // Values are ORed together first, so a bit listed twice flips only once; target 0101
            // with values 0011 and 0001 gives input 0011 and target 0110.
            foreach (var item in values) { input |= Convert.ToInt32(item); }
            target ^= input;
        }

        /// <summary>
        /// 在指定的枚举值里面翻转某些枚举
        /// </summary>
        public static void FlipEnum(ref int target, T value) {
            target ^= Convert.ToInt32(value);
        }
        #endregion

        #region 集合操作
        #pragma warning disable 0183
        #pragma warning disable 0252
        #pragma warning disable 0253


        /// <summary>
        /// 集合中的枚举数量
        /// </summary>
        public static int EnumCount {
            get {
                Init();
                return nameArray.Length;
            }
        }
        #region 集合接口支持
        public T MinEnum => minEnum;
        public T MaxEnum => maxEnum;
        /// <summary>
        /// The constructor runs Init, so nameArray is already filled for any instance.
        /// </summary>
        public int Count => nameArray.Length;
        public bool IsReadOnly => true;

        /// <summary>
        /// The index is turned into T as an underlying value through Enum.ToObject, not looked up
        /// in valueArray, so this[3] is the T whose value is 3, whether or not a member has that
        /// value.
        /// </summary>
        public T this[int index] => (T)Enum.ToObject(typeof(T), index);

        /// <summary>
        /// 返回缓存列表名单
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator() {
            foreach (var item in valueArray) yield return item;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Each of these five explicit members throws NotImplementedException, in line with
        /// IsReadOnly returning true.
        /// </summary>
        void ICollection<T>.Add(T item) {
            throw new NotImplementedException();
        }

        void ICollection<T>.Clear() {
            throw new NotImplementedException();
        }
        bool ICollection<T>.Contains(T item) {
            throw new NotImplementedException();
        }
        void ICollection<T>.CopyTo(T[] array, int arrayIndex) {
            throw new NotImplementedException();
        }
        bool ICollection<T>.Remove(T item) {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
    }

    public static class MacroEnum {
        /// <summary>
        /// 检查examineCC内的是否存在filterCC的所有枚举
        /// </summary>
        /// <returns></returns>
        public static bool CheckEnum<T>(T examineCC, T filterCC) where T : Enum {
            // Widening to Int64 lets this version handle long-backed enums; the test is the same
            // as in the generic class's CheckEnum.
            var filter = Convert.ToInt64(filterCC);           //过滤器
            var exMask = Convert.ToInt64(examineCC) & filter;//仅保留过滤器中存在的枚举
            var diff = exMask ^ filter;

            return exMask > 0 && !(diff > 0);             //仅保留过滤器中存在的枚举
            //检查一下是否其他数量和过滤器相同,以确保每个枚举都存在(排除A>=1 B>=1 A<=1 B<=1 )
            //存在大于0的枚举
        }

        /// <summary>
        /// 在指定的枚举值里面增加某些枚举
        /// </summary>
        public static void SetEnum<T>(ref T target, T value) where T : Enum {
            // Both sides are widened to Int64, combined, and rebuilt as T, since bitwise operators
            // cannot be applied to a generic Enum directly.
            var bits = Convert.ToInt64(target);
            bits |= Convert.ToInt64(value);
            // Enum.ToObject turns the combined value back into T even when no single member has that
            // value.
            target = (T)Enum.ToObject(typeof(T), bits);
        }

        /// <summary>
        /// 在指定的枚举值里面移除某些枚举
        /// </summary>
        public static void ResetEnum<T>(ref T target, T value) where T : Enum {
            var bits = Convert.ToInt64(target);
            bits &= ~Convert.ToInt64(value);         //按位取反后执行与左侧为1,右侧为0保留,右侧为1左侧为0剔除
            target = (T)Enum.ToObject(typeof(T), bits);
        }

        /// <summary>
        /// 在指定的枚举值里面转换某些枚举的状态
        /// </summary>
        public static void SwitchEnum<T>(ref T target, bool select, T value) where T : Enum {
            // true routes to SetEnum and false to ResetEnum, so the bits of value end up set or
            // cleared whatever their prior state.
            if (select)
                SetEnum<T>(ref target, value);
            else
                ResetEnum<T>(ref target, value);
        }

        /// <summary>
        /// 在指定的枚举值里面翻转某些枚举
        /// </summary>
        public static void FlipEnum<T>(ref T target, T value) where T : Enum {
            var bits = Convert.ToInt64(target);
            bits ^= Convert.ToInt64(value);          //异或取反,如果目标已经有了就相当于移除了
            target = (T)Enum.ToObject(typeof(T), bits);
        }
    }
}
