/*
 * Stores control points carrying handles, colour, rotation, scale and an extra float, and
 * evaluates them as a piecewise curve over a parameter t from 0 to 1. GetDeltaT splits t into a
 * segment index and a local fraction. GetPoint resolves that index by clamping, or by wrapping
 * when CurveLoop is set. The Evaluate methods interpolate across the segment: a cubic Bezier for
 * position, a squad-style blend of neighbouring rotations for rotation, and linear or MacroCurve
 * blends for colour and the extra value. EvaluateRotation keeps state between calls, and the IList
 * members pass straight through to the point list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.CustomEditor;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Base
{
    /// <summary>
    /// A class representing a cubic bezier spline.
    /// </summary>
    [Serializable]
    public class RalneviaSpline : IList<RalneviaSpline.SplinePoint>
    {
        /// <summary>
        /// Handles are stored as offsets from Point, so moving Point carries both handles with it.
        /// StartHandle and EndHandle give world positions; the Local variants give the raw offsets.
        /// </summary>
        [Serializable]
        public struct SplinePoint
        {
            [Rename("坐标控制")]
            public Vector3 Point;
            [Rename("起点手柄")] [SerializeField]
            Vector3 startHandle;
            [Rename("终点手柄")] [SerializeField]
            Vector3 endHandle;
            [Rename("颜色控制")]
            public Color Color;
            [Rename("旋转控制")] [SerializeField]
            Quaternion rotation;
            [Rename("额外参数")]
            public float AttachValue;
            [Rename("缩放控制")] [SerializeField]
            Vector3 scale;

            public Vector3 StartHandle
            {
                // With Point (1,0,0) and a stored offset (-1,0,0), this returns the origin.
                // Setting it stores the new value minus the current Point.
                get => startHandle + Point;
                set => startHandle = value - Point;
            }

            public Vector3 StartHandleLocal
            {
                get => startHandle;
                set => startHandle = value;
            }

            public Vector3 EndHandle
            {
                get => endHandle + Point;
                set => endHandle = value - Point;
            }

            public Vector3 EndHandleLocal
            {
                get => endHandle;
                set => endHandle = value;
            }

            public Quaternion Rotation { get => rotation; set => rotation = value; }

            public Vector3 Scale { get => scale; set => scale = value; }

            /// <summary>
            /// The default handles sit one unit to the left and one unit to the right of the point.
            /// </summary>
            public SplinePoint(Vector3 position)
            {
                Point = position;
                startHandle = Vector3.left;
                endHandle = Vector3.right;
                Color = Color.white;
                rotation = Quaternion.identity;
                AttachValue=0;
                scale = Vector3.one;
            }

            /// <summary>
            /// The handles mirror each other: the end handle is dir and the start handle is -dir,
            /// both at dir's length.
            /// </summary>
            public SplinePoint(Vector3 position, Vector3 dir)
            {
                Point = position;
                startHandle = -dir;
                endHandle = dir;
                Color = Color.white;
                rotation = Quaternion.identity;
                AttachValue = 0;
                scale = Vector3.one;
            }
            
            /// <summary>
            /// Normalizes dir first, so weight alone sets each handle's length; a zero dir gives
            /// zero handles.
            /// </summary>
            public SplinePoint(Vector3 position, Vector3 dir, float weight)
            {
                Point = position;
                dir = dir.normalized;
                startHandle = -dir * weight;
                endHandle = dir * weight;
                Color = Color.white;
                rotation = Quaternion.identity;
                AttachValue = 0;
                scale = Vector3.one;
            }


            public SplinePoint(Vector3 position, Vector3 startHandle, Vector3 endHandle)
            {
                Point = position;
                this.startHandle = startHandle;
                this.endHandle = endHandle;
                Color = Color.white;
                rotation = Quaternion.identity;
                AttachValue = 0;
                scale = Vector3.one;
            }

            /// <summary>
            /// Each handle gets its own normalized direction and length, so the two handles need
            /// not be collinear.
            /// </summary>
            public SplinePoint(Vector3 position, Vector3 startHandleDir, float startHandleWeight, Vector3 endHandleDir, float endHandleWeight)
            {
                Point = position;
                startHandle = startHandleDir.normalized * startHandleWeight;
                endHandle = endHandleDir.normalized * endHandleWeight;
                Color = Color.white;
                rotation = Quaternion.identity;
                AttachValue = 0;
                scale = Vector3.one;
            }
            
            /// <summary>
            /// Mixes only the position and the two handle offsets; colour, rotation, scale and
            /// AttachValue do not affect the hash.
            /// </summary>
            public override int GetHashCode()
            {
                return Point.GetHashCode() ^ startHandle.GetHashCode() ^ endHandle.GetHashCode();
            }

            /// <summary>
            /// Default-valued point that GetPoint returns when the list is empty.
            /// </summary>
            public static SplinePoint Empty = default;

            /// <summary>
            /// Lets a point stand in for its position, as GetSplineRealLength does when it starts
            /// each segment from a control point.
            /// </summary>
            public static implicit operator Vector3(SplinePoint point)
            {
                //投射 提取坐标作为默认值
                return point.Point;
            }
        }

        [SerializeField] private List<SplinePoint> ControlPoint = new List<SplinePoint>();

        //对于一些测试来说，循环的值是可控的
        public bool CurveLoop = false;

        /// <summary>
        /// Number of curve segments: Count - 1 for an open curve, and Count when looping, because
        /// the last point then joins back to the first. An empty open list gives -1.
        /// </summary>
        public int useablePointCount
        {
            get
            {
                if (CurveLoop) return ControlPoint.Count;
                return ControlPoint.Count - 1;
            }
        }
        /// <summary>
        /// Scales t by the segment count and splits the result. With four open points, t = 0.5
        /// gives 1.5, which is segment 1 at fraction 0.5. t = 1 gives segment 3 at fraction 0,
        /// which GetPoint clamps to the last point.
        /// </summary>
        internal void GetDeltaT(float t, out int pointIndex, out float deltaT)
        {
            var count = useablePointCount;
            pointIndex = Mathf.FloorToInt(t * count);
            deltaT = Mathf.Clamp01(t * count - pointIndex);
        }

        /// <summary>
        /// Open curves clamp the index into 0..Count-1, so reads past either end repeat the end
        /// points. Looping curves wrap the index through MacroMath.PMod, so index Count reads point
        /// 0.
        /// </summary>
        internal SplinePoint GetPoint(int index)
        {
            if (ControlPoint.Count == 0)
                return SplinePoint.Empty;

            if (CurveLoop)
                return ControlPoint[MacroMath.PMod(index, ControlPoint.Count)];
            else
                return ControlPoint[Mathf.Clamp(index, 0, useablePointCount)];
        }

        /// <summary>
        /// XOR of every point's hash, so reordering the points does not change the result, and two
        /// points with equal hashes cancel out. An empty list returns the List object's own hash.
        /// </summary>
        public int GetListHashCode()
        {
            if (ControlPoint.Count < 1)
                return ControlPoint.GetHashCode();

            var hash = ControlPoint[0].GetHashCode();

            for (int i = 1; i < ControlPoint.Count; i++)
            {
                hash = hash ^ ControlPoint[i].GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// 获取点-点距离直线长度
        /// </summary>
        /// <returns></returns>
        public float GetSplineLength()
        {
            // Sums straight distances between consecutive Points in list order. Handles and the
            // closing segment of a looped curve are not included.
            if (ControlPoint.Count < 2)
                return 0;

            var previous = ControlPoint[1].Point;
            var length = Vector3.Distance(ControlPoint[0].Point, previous);
            for (int i = 2; i < ControlPoint.Count; i++)
            {
                length += Vector3.Distance(ControlPoint[i].Point, previous);
                previous = ControlPoint[i].Point;
            }

            return length;
        }

        /// <summary>
        /// 获取曲线距离(使用梯形积分)
        /// </summary>
        /// <param name="stepMultiplier"></param>
        /// <returns></returns>
        public float GetSplineRealLength(int stepMultiplier = 10)
        {
            if (ControlPoint.Count < 0)
                return 0;

            Vector3 cacheGetPoint = Vector3.zero;
            float length = 0;

            // Samples each segment stepMultiplier times and sums the chords. With three open
            // points and 10 steps, count is 2 and acuracy is 20, so segment 1 is sampled from t =
            // 0.55 to 1.0. An empty open list gives count -1, so the loop is skipped and the
            // length is 0.
            var count = useablePointCount;
            var acuracy = count * stepMultiplier;
            for (int i = 0; i < count; i++)
            {
                // Each segment restarts its chain from its own control point, which the Bezier
                // passes through at fraction 0.
                cacheGetPoint = GetPoint(i);
                for (int j = 1; j <= stepMultiplier; j++)
                {
                    var t = (float)(i * stepMultiplier + j) / (acuracy);
                    var nextPos = EvaluatePosition(t);
                    length += Vector3.Distance(nextPos, cacheGetPoint);
                    cacheGetPoint = nextPos;
                }
            }

            return length;
        }

        /// <summary>
        /// 获取点-直线距离长度
        /// </summary>
        /// <param name="t"></param>
        /// <param name="stepMultiplier"></param>
        /// <returns></returns>
        public float GetSplineRealLength(float t, float stepMultiplier = 10)
        {
            if (ControlPoint.Count < 0)
                return 0;

            Vector3 cacheGetPoint = Vector3.zero;
            float length = 0;

            var count = useablePointCount;
            // Because stepMultiplier is a float here, acuracy and innerT are floats as well.
            var acuracy = count * stepMultiplier;

            for (int i = 0; i < count; i++)
            {
                cacheGetPoint = GetPoint(i);
                for (int j = 1; j <= stepMultiplier; j++)
                {
                    var innerT = (i * stepMultiplier + j) / (acuracy);
                    var nextPos = EvaluatePosition(innerT);

                    // With three open points, 10 steps and t = 0.3, chords up to the sample at 0.3
                    // are summed. The sample at 0.35 exceeds t, so the distance from the last
                    // sample to the position at t is added and the method returns.
                    if (innerT > t)
                    {
                        length += Vector3.Distance(EvaluatePosition(t), cacheGetPoint);
                        return length;
                    }

                    length += Vector3.Distance(nextPos, cacheGetPoint);
                    cacheGetPoint = nextPos;
                }
            }

            return length;
        }

        /// <summary>
        /// Cubic Bezier through the segment's start point, that point's world end handle, the next
        /// point's world start handle, and the next point.
        /// </summary>
        public Vector3 EvaluatePosition(float t)
        {
            GetDeltaT(t, out int pointIndex, out float deltaT);
            var p0 = GetPoint(pointIndex);
            var p1 = GetPoint(pointIndex + 1);

            MacroCurve.BezierCurve3(p0.Point, p0.EndHandle, p1.StartHandle, p1.Point, deltaT, out var position);
            return position;
        }

        /// <summary>
        /// Carried between EvaluateRotation calls on this instance, whatever t those calls used.
        /// </summary>
        Quaternion lastRotation = Quaternion.identity;
        int overRotate = 0;
        /// <summary>
        /// Reads the rotations at the segment start, the point before it, and the two points after
        /// it, so each segment's shape depends on its neighbours. At open ends, the clamping in
        /// GetPoint repeats the end rotations.
        /// </summary>
        public Quaternion EvaluateRotation(float t)
        {
            GetDeltaT(t, out int pointIndex, out float deltaT);
            var p0 = GetPoint(pointIndex).Rotation;
            var p1 = GetPoint(pointIndex + 1).Rotation;
            var p2 = GetPoint(pointIndex - 1).Rotation;
            var p3 = GetPoint(pointIndex + 2).Rotation;

            // The arguments run current, previous, two ahead, next: the outer pair builds the
            // tangents and the middle pair are the endpoints.
            Quaternion rot = CalculateCubicRotation(p0, p2, p3, p1, deltaT);

            //反转承接
            if (lastRotation != Quaternion.identity)
            {
                // Compared with the rotation returned by the previous call on this instance.
                if (Quaternion.Angle(rot, lastRotation) > 90 && overRotate > 5)
                {
                    rot = lastRotation;
                    overRotate++;
                }
                else
                    overRotate = 0;
            }
            lastRotation = rot;
            return rot;
        }
        public float EvaluateAttachParam(float t)
        {
            GetDeltaT(t, out int pointIndex, out float deltaT);
            var p0 = GetPoint(pointIndex).AttachValue;
            var p1 = GetPoint(pointIndex + 1).AttachValue;
            
            // Blends the two AttachValues by deltaT through MacroCurve.BezierCurve1.
            MacroCurve.BezierCurve1(p0, p1, deltaT, out var position);
            return position;
        }
        /// <summary>
        /// Colour is interpolated linearly between the segment's two points.
        /// </summary>
        public Color EvaluateColor(float t)
        {
            GetDeltaT(t, out int pointIndex, out float deltaT);
            var c0 = GetPoint(pointIndex).Color;
            var c1 = GetPoint(pointIndex + 1).Color;
            return Color.Lerp(c0, c1, deltaT);
        }

        #region IList
        public int IndexOf(SplinePoint item)
        {
            return ControlPoint.IndexOf(item);
        }

        /// <summary>
        /// The IList members call List&lt;T&gt; directly, so index checks and exceptions come from
        /// List.
        /// </summary>
        public void Insert(int index, SplinePoint item)
        {
            ControlPoint.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            ControlPoint.RemoveAt(index);
        }

        public void Add(SplinePoint item)
        {
            ControlPoint.Add(item);
        }

        public void Clear()
        {
            ControlPoint.Clear();
        }

        public bool Contains(SplinePoint item)
        {
            return ControlPoint.Contains(item);
        }

        public void CopyTo(SplinePoint[] array, int arrayIndex)
        {
            ControlPoint.CopyTo(array, arrayIndex);
        }

        public bool Remove(SplinePoint item)
        {
            return ControlPoint.Remove(item);
        }

        public int Count => ControlPoint.Count;

        public bool IsReadOnly => false;

        public SplinePoint this[int index]
        {
            get => ControlPoint[index];
            set => ControlPoint[index] = value;
        }

        public IEnumerator<SplinePoint> GetEnumerator()
        {
            return ControlPoint.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, so changes made through it change
        /// this spline.
        /// </summary>
        public static explicit operator List<SplinePoint>(RalneviaSpline target)
        {
            //使用原数据建议， 但是你改变这个数据会彻底损失掉
            return target.ControlPoint;
        }

        #endregion

        #region Private
        /// <summary>
        /// 四次插值 因为纯手写所以是伪代码
        /// </summary>
        /// <param name="p"></param>
        /// <param name="before"></param>
        /// <param name="after"></param>
        /// <param name="q"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        static Quaternion CalculateCubicRotation(Quaternion p, Quaternion before, Quaternion after, Quaternion q, float t)
        {
            Quaternion tangent0 = SquadTangent(before, p, q);
            Quaternion tangent1 = SquadTangent(p, q, after);
            // 2t(1 - t) is zero at both ends and 0.5 in the middle. The result therefore equals p
            // at t = 0 and q at t = 1, and leans furthest toward the tangent path halfway.
            float twoT = 2f * t * (1f - t);
            // Blends the direct arc from p to q with the arc between the two tangent quaternions.
            return Slerp(Slerp(p, q, t), Slerp(tangent0, tangent1, t), twoT);
        }

        /// <summary>
        /// 计算切线的四元数方法
        /// </summary>
        /// <param name="before"></param>
        /// <param name="center"></param>
        /// <param name="after"></param>
        /// <returns></returns>
        static Quaternion SquadTangent(Quaternion before, Quaternion center, Quaternion after)
        {
            // Logs of the relative rotations from center to each neighbour. Averaging and negating
            // them, exponentiating, and applying the result to center gives the tangent center *
            // exp(-(l1 + l2) / 4).
            Quaternion l1 = lnDif(center, before);
            Quaternion l2 = lnDif(center, after);
            Quaternion e = Quaternion.identity;
            // All four components are summed; w is zero in both logs, so e stays a pure
            // quaternion.
            for (int i = 0; i < 4; i++)
            {
                e[i] = -0.25f * (l1[i] + l2[i]);
            }

            return center * exp(e);
        }

        /// <summary>
        /// Relative rotation from a to b, normalized first because log calls Acos on w, which needs
        /// a value within -1..1.
        /// </summary>
        static Quaternion lnDif(Quaternion a, Quaternion b)
        {
            Quaternion diff = Quaternion.Inverse(a) * b;
            diff = Normalize(diff);
            return log(diff);
        }

        /// <summary>
        /// Scales to unit length; a zero quaternion becomes identity instead of being divided by
        /// zero.
        /// </summary>
        static Quaternion Normalize(Quaternion q)
        {
            float mag = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (mag > 0)
            {
                q.x /= mag;
                q.y /= mag;
                q.z /= mag;
                q.w /= mag;
            }
            else
            {
                q.x = 0;
                q.y = 0;
                q.z = 0;
                q.w = 1;
            }

            return q;
        }

        /// <summary>
        /// Exponential of a pure quaternion, ignoring w: (v·sin|v|/|v|, cos|v|). Below 1e-6,
        /// sin|v|/|v| is about 1, so v is kept unscaled and the division is avoided.
        /// </summary>
        static Quaternion exp(Quaternion q)
        {
            float angle = Mathf.Sqrt(q[0] * q[0] + q[1] * q[1] + q[2] * q[2]);
            if (angle < 0.000001)
            {
                return new Quaternion(q[0], q[1], q[2], Mathf.Cos(angle));
            }
            else
            {
                float sinAngleOverAngle = Mathf.Sin(angle) / angle;
                return new Quaternion(q[0] * sinAngleOverAngle, q[1] * sinAngleOverAngle, q[2] * sinAngleOverAngle, Mathf.Cos(angle));
            }
        }

        /// <summary>
        /// Log of a unit quaternion: (v·acos(w)/|v|, 0), which is the rotation axis scaled by half
        /// the rotation angle. Below 1e-6 it returns v with w set to 0 instead of dividing by |v|.
        /// </summary>
        static Quaternion log(Quaternion q)
        {
            float angle = Mathf.Sqrt(q[0] * q[0] + q[1] * q[1] + q[2] * q[2]);
            if (angle < 0.000001)
            {
                return new Quaternion(q[0], q[1], q[2], 0.0f);

            }
            else
            {
                float angleOverSinAngle = Mathf.Acos(q[3]) / angle;
                return new Quaternion(q[0] * angleOverSinAngle, q[1] * angleOverSinAngle, q[2] * angleOverSinAngle, 0.0f);
            }
        }
        /// <summary>
        /// Interpolates along the arc of angle omega = acos(dot). Nearly equal inputs (1 - cos ≤
        /// 1e-5) fall back to linear weights to avoid dividing by a sin omega near zero.
        /// </summary>
        static Quaternion Slerp(Quaternion p, Quaternion q, float t)
        {
            Quaternion qt; float cosOmega = Quaternion.Dot(p, q); float sinOmega, invSinOmega, scalep, scaleq;
            if ((1.0f + cosOmega) > 0.00001f)
            {
                if ((1.0f - cosOmega) > 0.00001f)
                {
                    float omega = Mathf.Acos(cosOmega); sinOmega = Mathf.Sin(omega); var sign = Mathf.Sign(sinOmega); invSinOmega = sign * 1 / sinOmega;
                    scalep = Mathf.Sin((1.0f - t) * omega) * invSinOmega; scaleq = Mathf.Sin(t * omega) * invSinOmega;
                }
                else { scalep = 1.0f - t; scaleq = t; }
                qt.x = scalep * p.x + scaleq * q.x; qt.y = scalep * p.y + scaleq * q.y; qt.z = scalep * p.z + scaleq * q.z; qt.w = scalep * p.w + scaleq * q.w;
            }
            else
            {
                var pi = Mathf.PI;
                // For nearly opposite inputs, swings from p toward (-p.y, p.x, -p.w, p.z), whose
                // dot product with p is zero, using weights sin((1-t)π/2) and sin(tπ/2). q is not
                // read in this branch.
                scalep = Mathf.Sin((1.0f - t) * pi * 0.5f); scaleq = Mathf.Sin(t * pi * 0.5f); qt.x = scalep * p.x - scaleq * p.y; qt.y = scalep * p.y + scaleq * p.x; qt.z = scalep * p.z - scaleq * p.w; qt.w = scalep * p.w + scaleq * p.z;
            }
            return qt;
        }
        /// <summary>
        /// Blends the components linearly, then normalizes the result.
        /// </summary>
        static Quaternion Nlerp(Quaternion p, Quaternion q, float t)
        {
            Quaternion target;
            float omega = 1 - t;
            target.x = omega * p.x + t * q.x;
            target.y = omega * p.y + t * q.y;
            target.z = omega * p.z + t * q.z;
            target.w = omega * p.w + t * q.w;
            target = RalneviaSpline.Normalize(target);
            return target;
        }

        /// <summary>
        /// Negates the vector part; for a unit quaternion this equals the inverse.
        /// </summary>
        static Quaternion GetQuatConjugate(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }
        #endregion
    }
}
