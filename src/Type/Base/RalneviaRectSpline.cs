/*
 * Stores control points and evaluates them along t. Each point has an anchor, handles kept
 * relative to that anchor, a rotation, a color and an extra value. Each Evaluate method turns t
 * into a segment index and a local fraction with GetDeltaT, then fetches that segment's two end
 * points through GetPoint. It blends them with a cubic Bezier for position, EulerDelta for
 * rotation, MacroCurve.BezierCurve1 for the extra value and Color.Lerp for color.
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
    /// A open or closed Bezier spline the are made of RectTransforms
    /// </summary>
    [Serializable]
    public class RalneviaRectSpline : IList<RalneviaRectSpline.RectSplinePoint>
    {
        [Serializable]
        public struct RectSplinePoint
        {
            /// <summary>
            /// Made with new(), so every field is zero. Unlike a point from the Vector2
            /// constructor, it has zero scale and a fully transparent black color. GetPoint returns
            /// it for an empty list.
            /// </summary>
            public static RectSplinePoint Empty = new();
            [SerializeField, Rename("锚点[0,1]")]
            Vector2 pointAnchor;
            [Rename("颜色控制")]
            public Color Color;
            [Rename("数值控制")]
            public float AttachValue;

            [SerializeField, Rename("起点手柄[0,1]")]
            Vector2 startHandlePivot;
            [SerializeField, Rename("终点手柄[0,1]")]
            Vector2 endHandlePivot;
            [SerializeField, Rename("旋转控制")]
            float rotationAngle;
            [SerializeField, Rename("缩放控制")]
            Vector3 scale;

            public Vector2 PointAnchor
            {
                get => pointAnchor;
                set => pointAnchor = value;
            }
            /// <summary>
            /// Reads as the stored offset plus the anchor: anchor (0.5, 0.5) with local (0.1, 0)
            /// reads (0.6, 0.5). Setting it stores the offset from the current anchor, so a later
            /// anchor change moves the handle with it.
            /// </summary>
            public Vector2 StartHandle
            {
                get => startHandlePivot + PointAnchor;
                set => startHandlePivot = value - PointAnchor;
            }
            public Vector2 StartHandleLocal
            {
                get => startHandlePivot;
                set => startHandlePivot = value;
            }

            public Vector2 EndHandle
            {
                get => endHandlePivot + PointAnchor;
                set => endHandlePivot = value - PointAnchor;
            }
            public Vector2 EndHandleLocal
            {
                get => endHandlePivot;
                set => endHandlePivot = value;
            }

            /// <summary>
            /// Only a z rotation is kept. The setter drops x and y, and eulerAngles.z comes back in
            /// [0, 360), so a -30 degree turn is stored as 330.
            /// </summary>
            public Quaternion RotationLocal
            {
                get => Quaternion.Euler(0, 0, rotationAngle);
                set => rotationAngle = value.eulerAngles.z;
            }
            public float RotationEulerLocal
            {
                get => rotationAngle;
                set => rotationAngle = value;
            }

            public Vector3 LocalScale
            {
                get => scale;
                set => scale = value;
            }

            public RectSplinePoint(Vector2 point)
            {
                this.pointAnchor = point;
                this.endHandlePivot = Vector2.zero;
                this.startHandlePivot = Vector2.zero;
                Color = Color.white;
                rotationAngle = 0;
                AttachValue = 0;
                scale = Vector3.one;
            }

            /// <summary>
            /// Only the anchor and the two handle offsets feed the hash. Equals is not overridden,
            /// so IndexOf, Contains and Remove use the default struct equality over every field.
            /// </summary>
            public override int GetHashCode()
            {
                return pointAnchor.GetHashCode() ^ startHandlePivot.GetHashCode() ^ endHandlePivot.GetHashCode();
            }
        }

        [SerializeField]
        List<RectSplinePoint> ControlPoint = new List<RectSplinePoint>();

        /// <summary>
        /// This determines if the spline should loop at its ends.
        /// </summary>
        public bool CurveLoop = false;

        /// <summary>
        /// The number of control points in the array that are actually used.
        /// </summary>
        public int useablePointCount
        {
            // Number of segments. A loop has one per point, with its last segment joining back to
            // the first, and an open curve has one fewer. An empty open list gives -1.
            get
            {
                if (CurveLoop) return ControlPoint.Count;
                else return ControlPoint.Count - 1;
            }
        }

        public int Count => ControlPoint.Count;
        public bool IsReadOnly => false;
        public RectSplinePoint this[int index]
        {
            get => ControlPoint[index];
            set => ControlPoint[index] = value;
        }

        internal void GetDeltaT(float t, out int pointIndex, out float deltaT)
        {
            float usedPointCount = useablePointCount;
            // Example for an open curve of 5 points (4 segments): t = 0.6 gives 2.4, so segment 2
            // at fraction 0.4. t = 1 gives segment 4 at fraction 0, which GetPoint clamps to the
            // last point.
            pointIndex = Mathf.FloorToInt(t * usedPointCount);
            // With one point on an open curve the count is 0, so pointIndex and deltaT are 0.
            deltaT = Mathf.Clamp01(t * usedPointCount - pointIndex);
        }

        //the amount of control points that you would access is Count + 1 because we use the extra one
        internal RectSplinePoint GetPoint(int index)
        {
            if (ControlPoint.Count == 0) return RectSplinePoint.Empty;
            // On a loop the index goes through MacroMath.PMod with Count. On an open curve it is
            // clamped to useablePointCount, the last index, which keeps index + 1 of the last
            // segment, and any t outside [0, 1], on an end point.
            if (CurveLoop) return ControlPoint[MacroMath.PMod(index, ControlPoint.Count)];
            else return ControlPoint[Mathf.Clamp(index, 0, useablePointCount)];
        }

        public Vector2 EvaluatePosition(float t)
        {
            GetDeltaT(t, out var index, out var deltaT);

            RectSplinePoint a = GetPoint(index), b = GetPoint(index + 1);
            // The curve leaves a along a's end handle and enters b along b's start handle.
            MacroCurve.BezierCurve3(a.PointAnchor, a.EndHandle, b.StartHandle, b.PointAnchor, deltaT, out var tPos);

            return tPos;
        }
        public float EvaluateRotation(float t)
        {
            GetDeltaT(t, out var index, out var deltaT);

            float a = GetPoint(index).RotationEulerLocal, b = GetPoint(index + 1).RotationEulerLocal;
            // With a = 10, b = 350 and deltaT 0.5 this gives 10 + 170 = 180.
            return a + EulerDelta(a, b) * deltaT;
        }
        public float EvaluateAttachParam(float t)
        {
            GetDeltaT(t, out var index, out var deltaT);

            float a = GetPoint(index).AttachValue, b = GetPoint(index + 1).AttachValue;
            MacroCurve.BezierCurve1(a, b, deltaT, out var tPos);

            return tPos;
        }
        public Color EvaluateColor(float t)
        {
            GetDeltaT(t, out var index, out var deltaT);

            Color a = GetPoint(index).Color, b = GetPoint(index + 1).Color;
            return Color.Lerp(a, b, deltaT);
        }

        public int IndexOf(RectSplinePoint item) => ControlPoint.IndexOf(item);
        public void Insert(int index, RectSplinePoint item) => ControlPoint.Insert(index, item);
        public void RemoveAt(int index) => ControlPoint.RemoveAt(index);
        public void Add(RectSplinePoint item) => ControlPoint.Add(item);
        public void Clear() => ControlPoint.Clear();
        public bool Contains(RectSplinePoint item) => ControlPoint.Contains(item);
        public void CopyTo(RectSplinePoint[] array, int arrayIndex) => ControlPoint.CopyTo(array, arrayIndex);
        public bool Remove(RectSplinePoint item) => ControlPoint.Remove(item);
        public IEnumerator<RectSplinePoint> GetEnumerator() => ControlPoint.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// With both inputs first brought into [360,720), the result lies in (-360,360) and is b
        /// minus a. For a = 10 and b = 350 it is 340, not the short -20 turn, and EvaluateRotation
        /// adds this difference to a.
        /// </summary>
        internal static float EulerDelta(float eulerA, float eulerB)
        {
            // C# % keeps the sign of the left value, so 30 becomes 390 but -30 becomes 330. For a
            // = 30 and b = -30 the result is (330 - 390) % 360 = -60.
            float leftAngle = eulerA % 360 + 360;
            float rightAngle = eulerB % 360 + 360;
            return (rightAngle - leftAngle) % 360;
        }
    }
}
