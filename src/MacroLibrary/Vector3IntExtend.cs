/*
 * Extension methods for Unity's Vector3Int. They cover component-wise arithmetic with another
 * Vector3Int, a Vector3 or a scalar, plus component min and max, per-axis setters, conversion from
 * Vector3 by floor, ceiling or rounding, and non-negative and bounds checks. The overloads that
 * take a Vector3 compute in float and then truncate toward zero with an int cast.
 */
using System.Runtime.CompilerServices;

using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
   
    
    public static class Vector3IntExtend
    {
       

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Add(this Vector3Int a, Vector3Int b) => new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);

        /// <summary>
        /// Truncates after adding. For example, (1,1,1) plus (0.6,-1.6,0) gives (1.6,-0.6,1), which
        /// becomes (1,0,1).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Add(this Vector3Int a, Vector3 b) => new Vector3Int((int)(a.x + b.x), (int)(a.y + b.y), (int)(a.z + b.z));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Add(this Vector3Int a, int b) => new Vector3Int(a.x + b, a.y + b, a.z + b);



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Sub(this Vector3Int a, Vector3Int b) => new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Sub(this Vector3Int a, Vector3 b) => new Vector3Int((int)(a.x - b.x), (int)(a.y - b.y), (int)(a.z - b.z));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Sub(this Vector3Int a, int b) => new Vector3Int(a.x - b, a.y - b, a.z - b);


        /// <summary>
        /// Integer products wrap on overflow in the default unchecked context.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Mul(this Vector3Int a, Vector3Int b) => new Vector3Int(a.x * b.x, a.y * b.y, a.z * b.z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Mul(this Vector3Int a, Vector3 b) => new Vector3Int((int)(a.x * b.x), (int)(a.y * b.y), (int)(a.z * b.z));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Mul(this Vector3Int a, int b) => new Vector3Int(a.x * b, a.y * b, a.z * b);


        /// <summary>
        /// Integer division truncates toward zero, so -7/2 gives -3. A zero component in b throws
        /// DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Div(this Vector3Int a, Vector3Int b) => new Vector3Int(a.x / b.x, a.y / b.y, a.z / b.z);

        /// <summary>
        /// Float division by zero gives infinity or NaN, and the int cast of those values does not
        /// give a meaningful component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Div(this Vector3Int a, Vector3 b) => new Vector3Int((int)(a.x / b.x), (int)(a.y / b.y), (int)(a.z / b.z));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Div(this Vector3Int a, int b) => new Vector3Int(a.x / b, a.y / b, a.z / b);


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Negative(this Vector3Int a) => new Vector3Int(-a.x, -a.y, -a.z);



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Min(this Vector3Int a, Vector3Int b)
        {
            return new Vector3Int(System.Math.Min(a.x,b.x), System.Math.Min(a.y,b.y), System.Math.Min(a.z,b.z));
        }



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int Max(this Vector3Int a, Vector3Int b)
        {
            return new Vector3Int(System.Math.Max(a.x,b.x), System.Math.Max(a.y,b.y), System.Math.Max(a.z,b.z));

        }




        /// <summary>
        /// Vector3Int is a struct passed by value, so this changes only the copy. Callers must use
        /// the returned vector.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int SetX(this Vector3Int  vec, int x){
            vec.x = x;
            return vec;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int SetY (this Vector3Int  vec, int y){
            vec.y = y;
            return vec;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3Int SetZ (this Vector3Int  vec, int z){
            vec.z = z;
            return vec;
        }


        /// <summary>
        /// Unlike the int casts above, this rounds toward negative infinity, so -0.5 becomes -1.
        /// </summary>
        public static Vector3Int Floor2Int(this Vector3 value)
        {
            return new Vector3Int(Mathf.FloorToInt(value.x), Mathf.FloorToInt(value.y), Mathf.FloorToInt(value.z));
        }

        public static Vector3Int Ceil2Int(this Vector3 value)
        {
            return new Vector3Int(Mathf.CeilToInt(value.x), Mathf.CeilToInt(value.y), Mathf.CeilToInt(value.z));
        }

        /// <summary>
        /// Mathf.RoundToInt sends .5 to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static Vector3Int Round2Int(this Vector3 value)
        {
            return new Vector3Int(Mathf.RoundToInt(value.x), Mathf.RoundToInt(value.y), Mathf.RoundToInt(value.z));
        }



        /// <summary>
        /// Zero counts as valid; any negative component fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValid(this Vector3Int lhs)
        {
            return lhs.x >= 0 && lhs.y >= 0 && lhs.z >= 0;
                
        }

        /// <summary>
        /// Checks each axis against 0 and the same axis of max using the int IsInIndexRange
        /// overload. The vector passes only if all three axes pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInIndexRange(this Vector3Int lhs, Vector3Int max)
        {
            return lhs.x.IsInIndexRange(0,max.x)&& lhs.y.IsInIndexRange(0, max.y) && lhs.z.IsInIndexRange(0, max.z);
        }


    }




}
