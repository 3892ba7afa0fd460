/*
 * Wraps one flag, x, in a serializable int read and written through XMath at index 0. It converts
 * to and from int and bool and widens to Bool2, Bool3 or Booln.
 */
using System;
using UnityEngine;
using XUty = DranoBex.Runtime.Type.Base;
using XMath      = DranoBex.Runtime.MacroLibrary.MacroMath;
namespace DranoBex.Runtime.Type
{
    [Serializable]
    public struct Bool1
    {
        [SerializeField]
        private int axis;
        public bool x { get { return XMath.GetEnumIndex(axis, 0); } set {XMath.SetEnumIndex(ref axis, 0, value);} }

        #region 构造
        /// <summary>
        /// Stores the int as given, higher bits included. Those bits travel along into int, Bool2
        /// and Bool3 conversions.
        /// </summary>
        public Bool1(int axis)
        {
            this.axis = axis;
        }
        public Bool1(bool x)
        {
            // true is stored as 1 and false as 0.
            axis = x? 1 : 0;
        }
        #endregion

        #region 隐式变换
        public static implicit operator int(Bool1 value) => value.axis;
        public static implicit operator Bool1(int value) => new Bool1(value);
        /// <summary>
        /// Reads bit 0, like x: -1 (false ^ true) is true and -2 (true ^ true) is false.
        /// </summary>
        public static implicit operator bool(Bool1 value) => value.x;
        public static implicit operator Bool1(bool value) => new Bool1(value);
        #endregion

        #region 显式变换
        public static explicit operator Bool2(Bool1 value)
        {
            return new Bool2(value.axis);
        }

        public static explicit operator Bool3(Bool1 value)
        { 
            return new Bool3(value.axis);
        }
        /// <summary>
        /// Booln receives only x, so any higher bits are dropped.
        /// </summary>
        public static explicit operator XUty.Booln(Bool1 value)
        {
            return new XUty.Booln(new bool[]{value.x});
        }

        #endregion

        #region 自运算
        /// <summary>
        /// true XORs with -1 and flips every bit of the int, not only x; false leaves the int
        /// unchanged. Example: 1 ^ true gives -2, whose x is false.
        /// </summary>
        public static Bool1 operator ^(Bool1 lhs, bool rhs)
        {
            return new Bool1(lhs.axis^(rhs ? -1 : 0));
        }
        #endregion
    }
}
