/*
 * Packs two flags, x at index 0 and y at index 1, into one serializable int. Constructors take
 * bools, sign-tested ints or a raw mask. It converts to int and Vector2 and widens or narrows to
 * the other flag types. Multiplying by a Vector2 zeroes the components whose flag is off.
 */
using System;
using UnityEngine;
using Math = System.Math;
using XUty       = DranoBex.Runtime.Type.Base;
using XMath      = DranoBex.Runtime.MacroLibrary.MacroMath;
namespace DranoBex.Runtime.Type
{
    [Serializable]
    public struct Bool2
    {
        [SerializeField]
        private int axis;
        public bool x { get { return XMath.GetEnumIndex(axis, 0); } set {XMath.SetEnumIndex(ref axis, 0, value);} }
        public bool y { get { return XMath.GetEnumIndex(axis, 1); } set {XMath.SetEnumIndex(ref axis, 1, value);} }


        /// <summary>
        /// Ready-made masks: SelectX is 1, SelectY is 2, SelectXY is 3 and SelectNull is 0.
        /// </summary>
        public static readonly Bool2 SelectX = new Bool2(true, false);
        public static readonly Bool2 SelectY = new Bool2(false, true);
        public static readonly Bool2 SelectXY = new Bool2(true, true);
        public static readonly Bool2 SelectNull = new Bool2(false, false);

        #region 构造
        /// <summary>
        /// Raw mask, kept whole including any bits above y.
        /// </summary>
        public Bool2(int axis)
        {
            this.axis = axis;
        }
        public Bool2(bool x, bool y)
        {
            axis =      x ? 1 : 0;
            axis |=     y ? 2 : 0;
        }
        /// <summary>
        /// Only positive values count as true. Example: (3, -1) gives axis 1, so x is true and y is
        /// false.
        /// </summary>
        public Bool2(int x, int y)
        {
            axis =      x > 0   ? 1 : 0;
            axis |=     y > 0   ? 2 : 0;
        }
        #endregion

        #region 隐式变换
        /// <summary>
        /// Same as the int constructor: the raw value is stored without masking.
        /// </summary>
        public static implicit operator Bool2(int value)
        {
            return new Bool2(){axis = value};
        }
        public static implicit operator int(Bool2 value) => value.axis;
        /// <summary>
        /// Each component is 1 when its flag is on and 0 when it is off.
        /// </summary>
        public static implicit operator Vector2(Bool2 value) => new Vector2(value.x ? 1 : 0, value.y ? 1 : 0);
        #endregion

        #region 运算符重载
        /// <summary>
        /// Keeps rhs components whose flag is on and zeroes the rest. Example: SelectX * (2, 5)
        /// gives (2, 0).
        /// </summary>
        public static Vector2 operator *(Bool2 lhs, Vector2 rhs) => new Vector2(lhs.x ? rhs.x : 0, lhs.y ? rhs.y : 0);
        public static Vector2 operator *(Vector2 lhs, Bool2 rhs) => new Vector2(rhs.x ? lhs.x : 0, rhs.y ? lhs.y : 0);
        #endregion

        #region 显式变换
        /// <summary>
        /// The whole int is passed on, so y survives inside the Bool1 and comes back when that
        /// Bool1 is converted to Bool2 again.
        /// </summary>
        public static explicit operator Bool1(Bool2 value)
        {
            return new Bool1(value.axis);
        }
        public static explicit operator Bool3(Bool2 value)
        {
            return new Bool3(value.axis);
        }
        /// <summary>
        /// Booln receives x and y only.
        /// </summary>
        public static explicit operator XUty.Booln(Bool2 value)
        {
            return new XUty.Booln(new bool[]{value.x, value.y});
        }

        /// <summary>
        /// true flips every bit of the int, so both x and y are inverted; false leaves it
        /// unchanged.
        /// </summary>
        public static Bool2 operator ^(Bool2 lhs, bool rhs)
        {
            return new Bool2(lhs.axis^(rhs ? -1 : 0));
        }
        #endregion

    }
}
