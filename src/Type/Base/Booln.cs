/*
 * Packs a growable sequence of booleans into 32-bit int words, one bit per entry, and keeps a
 * separate length that bounds every access. Each accessor checks the index against length, splits
 * it into a word index and a bit offset, and hands that word to MacroMath. AddBool grows storage
 * only when a new word is needed, and the explicit conversions read the first one to three
 * entries.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Base
{
    /// <summary>
    /// 动态大小的布尔数组
    /// </summary>
    [Serializable]
    public class Booln
    {
        /// <summary>
        /// Word i holds entries 32*i through 32*i+31, so the array size is a whole number of words
        /// and can cover more bits than length.
        /// </summary>
        [SerializeField, HideInInspector]
        int[] boolean;
        /// <summary>
        /// CheckIndex tests against this count, not the array size, so the spare bits in the last
        /// word cannot be reached.
        /// </summary>
        [SerializeField, HideInInspector]
        int length;
        /// <summary>
        /// 创建动态规模布尔数组
        /// </summary>
        /// <param name="length">规模长度</param>
        public Booln(int length)
        {
            boolean = new int[GetBoolIndexAt32BitArrayTotalLength(length)];
            this.length = length;
        }
        /// <summary>
        /// 创建动态规模布尔数组
        /// </summary>
        /// <param name="value">初始布尔值</param>
        public Booln(params bool[] value)
        {
            boolean = new int[GetBoolIndexAt32BitArrayTotalLength(value.Length)];
            length = value.Length;
            for (int i = 0; i < length; i++)
            {
                // Only true entries need a call, because a newly allocated int array starts with
                // every bit zero.
                if (value[i]) SetBool(i);
            }
        }
        /// <summary>
        /// 设置对应索引布尔为True
        /// </summary>
        public void SetBool(int index)
        {
            CheckIndex(index);
            MacroMath.SetEnumIndex(ref boolean[GetBoolIndexAt32BitArray(index, out int modulo)], modulo);
        }
        /// <summary>
        /// 设置对应索引布尔为False
        /// </summary>
        public void ResetBool(int index)
        {
            CheckIndex(index);
            MacroMath.ResetEnumIndex(ref boolean[GetBoolIndexAt32BitArray(index, out int modulo)], modulo);
        }
        /// <summary>
        /// 设置索引布尔状态
        /// </summary>
        public void SetBool(int index, bool value)
        {
            CheckIndex(index);
            MacroMath.SetEnumIndex(ref boolean[GetBoolIndexAt32BitArray(index, out int modulo)], modulo, value);
        }
        /// <summary>
        /// 获取索引布尔状态
        /// </summary>
        public bool GetBool(int index)
        {
            CheckIndex(index);
            return MacroMath.GetEnumIndex(boolean[GetBoolIndexAt32BitArray(index, out int modulo)], modulo);
        }

        /// <summary>
        /// 往数组末尾添加一个布尔，并自动扩充数组规模
        /// </summary>
        public void AddBool(bool value)
        {
            // Growing first makes length-1 the new slot, so SetBool passes CheckIndex. The value
            // overload is used for false as well as true, so the bit is written either way instead
            // of keeping whatever the word held.
            ReloadingArrayLength(length + 1);
            SetBool(length - 1, value);
        }

        /// <summary>
        /// 移除布尔数组末尾的最后一个布尔
        /// </summary>
        public void RemoveBool()
        {
            length -= 1; 
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void CheckIndex(int index)
        {
            if (index < 0 || index >= length ) { throw new IndexOutOfRangeException($"访问{index} 超出布尔数组范围{length}"); }
        }

        /// <summary>
        /// Copies the old words only when the word count rises. For example, going from 32 to 33
        /// entries grows from 1 to 2 words, while going from 33 to 34 keeps 2. The array is never
        /// shrunk.
        /// </summary>
        void ReloadingArrayLength(int length)
        {
            int wordCount = GetBoolIndexAt32BitArrayTotalLength(length);
            if (wordCount > boolean.Length)
            {
                var oldbool = boolean;
                boolean = new int[wordCount];
                for (int i = 0; i < oldbool.Length; i++) boolean[i] = oldbool[i];
            }
            this.length = length;
        }
        internal static int GetBoolIndexAt32BitArray(int index, out int modulo)
        {
            modulo = index % 32;
            return index / 32;
        }
        /// <summary>
        /// Rounds a count up to whole words: index 37 splits into word 1, bit 5; a count of 32
        /// gives 1 word, 33 gives 2, and 0 gives 0.
        /// </summary>
        internal static int GetBoolIndexAt32BitArrayTotalLength(int index)
        {
            int wordIndex = GetBoolIndexAt32BitArray(index, out int modulo);
            return wordIndex + ((modulo > 0) ? 1 : 0);
        }

        /// <summary>
        /// 转换大小为1的布尔数组
        /// </summary>
        public static explicit operator Bool1(Booln value)
        {
            // Reads entry 0 through GetBool, so a Booln with length 0 throws
            // IndexOutOfRangeException. The two- and three-value conversions below need at least 2
            // and 3 entries.
            return new Bool1(value.GetBool(0));
        }

        public static explicit operator Bool2(Booln value)
        {
            return new Bool2(value.GetBool(0), value.GetBool(1));
        }
        public static explicit operator Bool3(Booln value)
        {
            return new Bool3(value.GetBool(0), value.GetBool(1), value.GetBool(2));
        }
    }
}
