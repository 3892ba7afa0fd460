using System.Runtime.CompilerServices;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{

    /// <summary>
    /// Helpers for swapping up axes and converting between local and world space.
    /// </summary>
    public static class MacroTransferAxes
    {
        /// <summary>
        /// 右手坐标系 → 左手坐标系 ：将Y轴向上转换为Z轴向上
        /// </summary>
        public static Vector3 YupToZupAxes(Vector3 input)
        {
            // Swapping y and z is its own inverse, so this and ZupToYupAxes give the same result.
            return new Vector3(input.x, input.z, input.y);
        }

        /// <summary>
        /// 左手坐标系 → 右手坐标系 ：将Z轴向上转换为Y轴向上
        /// </summary>
        public static Vector3 ZupToYupAxes(Vector3 input)
        {
            return new Vector3(input.x, input.z, input.y);
        }

        /// <summary>
        /// 转换为将X、Z两个平面上的值附加到Unity的xz平面上，Y是Z的值。
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 UpwardPlaneToVector3(this Vector2 vec) => new Vector3(vec.x, 0, vec.y);

        /// <inheritdoc cref="UpwardPlaneToVector3(Vector2)"/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 UpwardPlaneToVector3(this (double, double) vec) => new Vector3((float)vec.Item1, 0, (float)vec.Item2);

        /// <summary>
        /// 转换为将Unity的xz平面上的XZ值从开头获取为二维的向量。
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 UpwardPlaneToVector2(this Vector3 vec) => new Vector2(vec.x, vec.z);


        /// <summary>
        /// 将Transform成员方法中的 局部坐标转换为 全局坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// 对缩放 <see cref="Vector3"/>,与旋转 <see cref="Quaternion"/>的转换需要其它拓展函数，如下：
        /// <list type="bullet">
        /// <item><seealso cref="TransformScaleLocalToWorld(Transform, Vector3)"/></item>
        /// <item><seealso cref="TransformRotateLocalToWorld(Transform, Quaternion)"/></item>
        /// <item><seealso cref="TransformVectorLocalToWorld(Transform, Vector3)"/></item>
        /// </list>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformPositionLocalToWorld(this Transform transform, Vector3 v) => v + transform.position;
        /// <summary>
        /// 将Transform成员方法中的 全局坐标转换为 局部坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// 对缩放 <see cref="Vector3"/>,与旋转 <see cref="Quaternion"/>的转换需要其它拓展函数，如下：
        /// <list type="bullet">
        /// <item><seealso cref="TransformScaleWorldToLocal(Transform, Vector3)"/></item>
        /// <item><seealso cref="TransformRotateWorldToLocal(Transform, Quaternion)"/></item>
        /// <item><seealso cref="TransformVectorWorldToLocal(Transform, Vector3)"/></item>
        /// </list>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformPositionWorldToLocal(this Transform transform, Vector3 v) => v - transform.position;
        /// <summary>
        /// 将Transform成员方法中的 局部坐标转换为 全局坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformRotateLocalToWorld(this Transform transform, Vector3 v) => transform.rotation * v;
        /// <summary>
        /// 将Transform成员方法中的 全局坐标转换为 局部坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，其它的需要其它拓展函数，如下：
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformRotateWorldToLocal(this Transform transform, Vector3 v) => Quaternion.Inverse(transform.rotation) * v;
        /// <summary>
        /// 将Transform成员方法中的 局部坐标转换为 全局坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Quaternion TransformRotateLocalToWorld(this Transform transform, Quaternion v) => transform.rotation * v;
        /// <summary>
        /// 将Transform成员方法中的 全局坐标转换为 局部坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，其它的需要其它拓展函数，如下：
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Quaternion TransformRotateWorldToLocal(this Transform transform, Quaternion v) => Quaternion.Inverse(transform.rotation) * v;
        /// <summary>
        /// 将Transform成员方法中的 局部坐标转换为 全局坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformScaleLocalToWorld(this Transform transform, Vector3 v) => v.Mul(transform.lossyScale);
        /// <summary>
        /// 将Transform成员方法中的 全局坐标转换为 局部坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformScaleWorldToLocal(this Transform transform, Vector3 v) => v.Div(transform.lossyScale);
        /// <summary>
        /// 将局部缩放转换为世界受限缩放。
        /// </summary>
        /// <param name="transform">Unity对象的变换组件</param>
        /// <param name="v">要转换的缩放向量</param>
        /// <returns>转换后的世界受限缩放向量</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformScaleLocalToRestrictWorld(this Transform transform, Vector3 v) => v.Mul(transform.localScale);
        /// <summary>
        /// 将世界受限的缩放转换为局部缩放
        /// </summary>
        /// <param name="transform">要转换的Transform对象</param>
        /// <param name="v">世界受限的缩放向量</param>
        /// <returns>转换后的局部缩放向量</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformScaleRestrictWorldToLocal(this Transform transform, Vector3 v) => v.Div(transform.localScale);
        /// <summary>
        /// 将Transform成员方法中的 局部坐标转换为 全局坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformVectorLocalToWorld(this Transform transform, Vector3 v) => transform.TransformRotateLocalToWorld(transform.TransformScaleLocalToWorld(v)) + transform.position;
        /// <summary>
        /// 将Transform成员方法中的 全局坐标转换为 局部坐标 转换后只有 坐标 <see cref="Vector3"/> 的变化，其它的需要其它拓展函数，如下：
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 TransformVectorWorldToLocal(this Transform transform, Vector3 v) => transform.TransformScaleWorldToLocal(transform.TransformRotateWorldToLocal(v - transform.position));
        /// <summary>
        /// 使用矩阵将局部坐标转换为世界坐标。
        /// </summary>
        public static Vector3 TransformVectorLocalToWorldWithMatrix(this Transform transform, Vector3 v) => transform.localToWorldMatrix.MultiplyPoint3x4(v);
        /// <summary>
        /// 使用矩阵将世界坐标转换为局部坐标。
        /// </summary>
        public static Vector3 TransformVectorWorldToLocalWithMatrix(this Transform transform, Vector3 v) => transform.worldToLocalMatrix.MultiplyPoint3x4(v);
    }

}
