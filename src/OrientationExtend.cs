/*
 * Converts the two orientation enums into Unity's unit axis vectors through extension methods, so
 * a direction can be stored as an enum value and turned into a vector on demand. Front and Back
 * map to the z axis. In 2D, UpFront and DownBack share the y axis. Any value outside the declared
 * members, such as a cast integer, yields a zero vector.
 */
using UnityEngine;

/// 空间朝向代理。
/// 可以通过代理枚举，来描述一个朝向
namespace DranoBex.Runtime
{
    /// <summary>
    /// 三维轴朝向描述枚举
    /// </summary>
    public enum Vector3Orientation
    {
        Front,
        Back,
        Up,
        Down,
        Left,
        Right,
    }

    /// <summary>
    /// 二维轴朝向描述枚举
    /// </summary>
    public enum Vector2Orientation
    {
        /// <summary>
        /// Maps to Vector2.up, so up and front are the same direction in 2D.
        /// </summary>
        UpFront,
        DownBack,
        Left,
        Right,
    }

    public static class OrientationExtend
    {
        // index to side
        public static Vector3 GetVector(this Vector3Orientation orient)
        {
            switch (orient)
            {
                case Vector3Orientation.Front:
                    return Vector3.forward;
                case Vector3Orientation.Back:
                    return Vector3.back;
                case Vector3Orientation.Up:
                    return Vector3.up;
                case Vector3Orientation.Down:
                    return Vector3.down;
                case Vector3Orientation.Left:
                    return Vector3.left;
                case Vector3Orientation.Right:
                    return Vector3.right;
                // Reached only by undefined cast values, since every declared member has its own
                // case.
                default:
                    return Vector3.zero;
            }
        }

        public static Vector2 GetVector(this Vector2Orientation orient)
        {
            switch (orient)
            {
                case Vector2Orientation.UpFront:
                    return Vector2.up;
                case Vector2Orientation.DownBack:
                    return Vector2.down;
                case Vector2Orientation.Left:
                    return Vector2.left;
                case Vector2Orientation.Right:
                    return Vector2.right;
                default:
                    return Vector2.zero;
            }
        }
    }

}
