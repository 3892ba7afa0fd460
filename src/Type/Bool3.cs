/*
 * Packs three axis flags into one serialized int, with x at bit value 1, y at 2 and z at 4. It
 * offers preset combinations, per-axis properties, and helpers that read or write the selected
 * components of vectors and Euler rotations. Operators let a Bool3 act as a 0/1 mask in Vector3
 * arithmetic. Conversions move the raw int in and out, or build Bool1, Bool2 and Booln from it.
 */
using System;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using System.Runtime.CompilerServices;
using DranoBex.Runtime.Type.Base;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 一个用于标识指定三维轴的布尔类
    /// </summary>
    [Serializable]
    public struct Bool3
    {
        /// <summary>
        /// The int constructor and the implicit int conversion store a value as given, so bits
        /// above the three flags are kept and show up again when converting back to int.
        /// </summary>
        [SerializeField]
        int axis;

        /// <summary>
        /// 只标识X轴
        /// </summary>
        public static readonly Bool3 SelectX = new Bool3(true, false, false);

        /// <summary>
        /// 只标识Y轴
        /// </summary>
        public static readonly Bool3 SelectY = new Bool3(false, true, false);

        /// <summary>
        /// 只标识Z轴
        /// </summary>
        public static readonly Bool3 SelectZ = new Bool3(false, false, true);

        /// <summary>
        /// 标识X和Y轴
        /// </summary>
        public static readonly Bool3 SelectXY = new Bool3(true, true, false);

        /// <summary>
        /// 标识X和Z轴
        /// </summary>
        public static readonly Bool3 SelectZX = new Bool3(true, false, true);

        /// <summary>
        /// 标识Y和Z轴
        /// </summary>
        public static readonly Bool3 SelectYZ = new Bool3(false, true, true);

        /// <summary>
        /// 标识X, Y, Z三个轴
        /// </summary>
        public static readonly Bool3 SelectXYZ = new Bool3(true, true, true);

        /// <summary>
        /// 三个轴都不标识
        /// </summary>
        public static readonly Bool3 SelectNull = new Bool3(false, false, false);

        /// <summary>
        /// 标识X
        /// </summary>
        public static Bool3 sx { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectX; }

        /// <summary>
        /// 标识Y
        /// </summary>
        public static Bool3 sy { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectY; }

        /// <summary>
        /// 标识Z
        /// </summary>
        public static Bool3 sz { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectZ; }

        /// <summary>
        /// 标识XY
        /// </summary>
        public static Bool3 sxy { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectXY; }

        /// <summary>
        /// 标识YZ
        /// </summary>
        public static Bool3 syz { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectYZ; }

        /// <summary>
        /// 标识ZX
        /// </summary>
        public static Bool3 szx { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectZX; }

        /// <summary>
        /// 标识XYZ
        /// </summary>
        public static Bool3 sxyz { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectXYZ; }

        /// <summary>
        /// 不标识任意轴
        /// </summary>
        public static Bool3 snothing { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => SelectNull; }

        /// <summary>
        /// 返回x轴是否被标识
        /// </summary>
        public bool x { get => MacroMath.GetEnumIndex(axis, 0); set => MacroMath.SetEnumIndex(ref axis, 0, value); }

        /// <summary>
        /// 返回y轴是否被标识
        /// </summary>
        public bool y { get => MacroMath.GetEnumIndex(axis, 1); set => MacroMath.SetEnumIndex(ref axis, 1, value); }

        /// <summary>
        /// 返回z轴是否被标识
        /// </summary>
        public bool z { get => MacroMath.GetEnumIndex(axis, 2); set => MacroMath.SetEnumIndex(ref axis, 2, value); }

        /// <summary>
        /// 三轴标识的构造函数
        /// </summary>
        /// <param name="axis">长度为3的二进制数</param>
        public Bool3(int axis) { this.axis = axis; }

        /// <summary>
        /// 三轴标识的构造函数
        /// </summary>
        /// <param name="x">X轴</param>
        /// <param name="y">Y轴</param>
        /// <param name="z">Z轴</param>
        public Bool3(bool x, bool y, bool z)
        {
            // (true, false, true) gives 1 | 4 = 5.
            axis = x ? 1 : 0;
            axis |= y ? 2 : 0;
            axis |= z ? 4 : 0;
        }

        /// <summary>
        /// 三轴标识的构造函数
        /// </summary>
        /// <param name="x">X轴</param>
        /// <param name="y">Y轴</param>
        /// <param name="z">Z轴</param>
        public Bool3(int x, int y, int z)
        {
            // Only positive arguments set a flag; (1, -1, 3) gives 5.
            axis = x > 0 ? 1 : 0;
            axis |= y > 0 ? 2 : 0;
            axis |= z > 0 ? 4 : 0;
        }

        /// <summary>
        /// 返回父向量中被选中的分量值
        /// </summary>
        /// <param name="vec">父向量</param>
        public float GetSelectVector(Vector3 vec)
        {
            // Returns the first selected component in x, y, z order, so SelectXY on (3, 4, 5)
            // gives 3. With nothing selected it returns 0.
            if (x)
                return vec.x;
            if (y)
                return vec.y;
            if (z)
                return vec.z;
            return 0;
        }

        /// <summary>
        /// 设置父向量中被选中的分量值
        /// </summary>
        /// <param name="vec">父向量</param>
        /// <param name="value">更改值</param>
        public Vector3 SetSelectVector(Vector3 vec, float value)
        {
            // Unlike the getter, this writes the value into every selected component.
            if (x)
                vec.x = value;
            if (y)
                vec.y = value;
            if (z)
                vec.z = value;
            return vec;
        }

        /// <summary>
        /// 返回父四元数中被选中的分量值
        /// </summary>
        /// <param name="rot">父四元数</param>
        public float GetSelectRotation(Quaternion rot)
        {
            // Unity reports Euler angles in the 0 to 360 degree range, so an angle set as -30
            // reads back as 330.
            if (x)
                return rot.eulerAngles.x;
            if (y)
                return rot.eulerAngles.y;
            if (z)
                return rot.eulerAngles.z;
            return 0;
        }

        /// <summary>
        /// 设置父四元数中被选中的分量值
        /// </summary>
        /// <param name="vec">父四元数</param>
        /// <param name="value">更改值</param>
        public Vector3 SetSelectVector(Quaternion vec, float value)
        {
            // Returns the edited Euler angles as a Vector3 rather than a rotation;
            // SetSelectRotation converts the same result back with Quaternion.Euler.
            Vector3 rot = vec.eulerAngles;
            if (x)
                rot.x = value;
            if (y)
                rot.y = value;
            if (z)
                rot.z = value;
            return rot;
        }

        /// <summary>
        /// 设置父四元数中被选中的分量值
        /// </summary>
        /// <param name="vec">父四元数</param>
        /// <param name="value">更改值</param>
        public Quaternion SetSelectRotation(Quaternion vec, float value)
        {
            Vector3 rot = vec.eulerAngles;
            if (x)
                rot.x = value;
            if (y)
                rot.y = value;
            if (z)
                rot.z = value;
            // Unity may report a different but equivalent Euler triple for the rebuilt rotation,
            // so a component written here need not read back unchanged.
            return Quaternion.Euler(rot);
        }

        /// <summary>
        /// Writes the raw int directly through an object initializer, bypassing the bool
        /// constructors.
        /// </summary>
        public static implicit operator Bool3(int value)
        {
            return new Bool3() { axis = value };
        }

        public static implicit operator int(Bool3 value) => value.axis;

        /// <summary>
        /// Selected axes become 1 and the rest 0; for example, SelectZX gives (1, 0, 1).
        /// </summary>
        public static implicit operator Vector3(Bool3 value) => new Vector3(value.x ? 1 : 0, value.y ? 1 : 0, value.z ? 1 : 0);

        /// <summary>
        /// Each set flag counts as 1, so SelectX + (2, 2, 2) gives (3, 2, 2).
        /// </summary>
        public static Vector3 operator +(Bool3 lhs, Vector3 rhs) => new Vector3((lhs.x ? 1 : 0) + rhs.x, (lhs.y ? 1 : 0) + rhs.y, (lhs.z ? 1 : 0) + rhs.z);

        public static Vector3 operator +(Vector3 lhs, Bool3 rhs) => new Vector3((rhs.x ? 1 : 0) + lhs.x, (rhs.y ? 1 : 0) + lhs.y, (rhs.z ? 1 : 0) + lhs.z);

        public static Vector3 operator -(Bool3 lhs, Vector3 rhs) => new Vector3((lhs.x ? 1 : 0) - rhs.x, (lhs.y ? 1 : 0) - rhs.y, (lhs.z ? 1 : 0) - rhs.z);

        public static Vector3 operator -(Vector3 lhs, Bool3 rhs) => new Vector3(lhs.x - (rhs.x ? 1 : 0), lhs.y - (rhs.y ? 1 : 0), lhs.z - (rhs.z ? 1 : 0));

        /// <summary>
        /// Masks the vector so cleared axes become 0: SelectXY * (3, 4, 5) gives (3, 4, 0).
        /// </summary>
        public static Vector3 operator *(Bool3 lhs, Vector3 rhs) => new Vector3(lhs.x ? rhs.x : 0, lhs.y ? rhs.y : 0, lhs.z ? rhs.z : 0);

        public static Vector3 operator *(Vector3 lhs, Bool3 rhs) => new Vector3(rhs.x ? lhs.x : 0, rhs.y ? lhs.y : 0, rhs.z ? lhs.z : 0);

        /// <summary>
        /// Gives the reciprocal of each selected component and 0 elsewhere. A selected zero
        /// component follows float division and becomes infinity.
        /// </summary>
        public static Vector3 operator /(Bool3 lhs, Vector3 rhs) => new Vector3(lhs.x ? 1 / rhs.x : 0, lhs.y ? 1 / rhs.y : 0, lhs.z ? 1 / rhs.z : 0);

        /// <summary>
        /// Returns the length of the masked vector: (3, 4, 12) / SelectXY is 5.
        /// </summary>
        public static float operator /(Vector3 lhs, Bool3 rhs) => (rhs * lhs).magnitude;

        /// <summary>
        /// XOR with true flips every bit of the int, not just the three flags. SelectX (1) becomes
        /// -2, which reads as y and z set and x clear, with all higher bits set as well.
        /// </summary>
        public static Bool3 operator ^(Bool3 lhs, bool rhs) { return new Bool3(lhs.axis ^ (rhs ? -1 : 0)); }

        public static Bool3 operator ^(bool lhs, Bool3 rhs) { return new Bool3((lhs ? -1 : 0) ^ rhs.axis); }

        public static explicit operator Bool1(Bool3 value)
        {
            // Passes the raw int, including any high bits, to the Bool1 constructor.
            return new Bool1(value.axis);
        }

        public static explicit operator Bool2(Bool3 value)
        {
            // Passes the same raw int to the Bool2 constructor.
            return new Bool2(value.axis);
        }

        public static explicit operator Booln(Bool3 value)
        {
            // Builds Booln from the three decoded flags in x, y, z order, so any high bits are
            // dropped.
            return new Booln(new bool[] { value.x, value.y, value.z });
        }
    }
}
