/*
 * Models a 3D segment by its two endpoints and caches its vector, length and direction. Each
 * cached value has a dirty flag that its getter checks before recomputing. Changing an endpoint
 * marks all three dirty. Setting Length, Vector or Dirtection instead keeps PointA fixed, moves
 * PointB, and marks only the values the change affects.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 3d线段
    /// </summary>
    [Serializable]
    public struct LineSegment3
    {
        [SerializeField]
        private Vector3 pointA;
        [SerializeField]
        private Vector3 pointB;
        /// <summary>
        /// Only the two endpoints carry SerializeField; these caches and flags are rebuilt from
        /// them on demand.
        /// </summary>
        private float length;
        private Vector3 vector;
        private Vector3 direction;
        private bool dirtyLength;
        private bool dirtyVector;
        private bool dirtyDriection;

        /// <summary>
        /// 线段起始点
        /// </summary>
        public Vector3 PointA { 
            get => pointA; 
            set { 
                // The flags are raised only when the new endpoint differs from the old one.
                if (pointA != value) SetDrity();
                pointA = value; 
            } 
        }

        /// <summary>
        /// 线段终点
        /// </summary>
        public Vector3 PointB { 
            get => pointB; 
            set { 
                if (pointB != value) SetDrity();
                pointB = value;
            } 
        }

        /// <summary>
        /// 获取该线段的长度
        /// </summary>
        public float Length
        {
            get
            {
                // Reads through the Vector property, so a stale vector is refreshed first.
                if (dirtyLength) length = Vector.magnitude;
                dirtyLength = false;
                return length;
            }
            set
            {
                // Keeps the direction and moves B. With A=(0,0,0) and B=(2,0,0), setting Length to
                // 5 puts B at (5,0,0).
                pointB = pointA + Dirtection * value;
                length = value;
                dirtyLength = false;
                dirtyVector = true;
            }
        }

        /// <summary>
        /// 获取该线段的向量
        /// </summary>
        public Vector3 Vector { 
            get
            {
                if (dirtyVector) vector = pointB - pointA;
                dirtyVector = false;
                return vector;
            }
            set
            {
                // Direction is flagged dirty here because the new vector may point elsewhere.
                pointB = pointA + value;
                vector = value;
                dirtyVector = false;
                dirtyLength = true;
                dirtyDriection = true;
            }
        }

        /// <summary>
        /// 获取该线段的方向
        /// </summary>
        public Vector3 Dirtection { 
            get
            {
                // With both endpoints equal this is 0/0, which gives NaN components.
                if (dirtyDriection) direction = Vector / Length;
                dirtyDriection = false;
                return direction;
            }
            set
            {
                var dir = value.normalized;
                // Keeps the current length while swinging B around A.
                pointB = pointA + dir * Length;
                direction = dir;
                dirtyDriection = false;
                dirtyVector = true;
            }
        }

        public LineSegment3(Vector3 a, Vector3 b)
        {
            pointA = a;
            pointB = b;
            // The -1 is never read while dirtyLength is true; the first Length read recomputes it.
            length = -1;
            vector = Vector3.zero;
            direction = Vector3.zero;
            dirtyLength = true;
            dirtyVector = true;
            dirtyDriection = true;
        }

        public LineSegment3(Vector3 a, Vector3 dir, float length)
        {
            pointA = a;
            // Normalizing dir makes length the exact distance from a to b.
            pointB = a + dir.normalized * length;
            this.length = -1;
            vector = Vector3.zero;
            direction = Vector3.zero;
            dirtyLength = true;
            dirtyVector = true;
            dirtyDriection = true;
        }

        /// <summary>
        /// 设置所有状态数据为脏・
        /// </summary>
        private void SetDrity()
        {
            dirtyLength = true;
            dirtyVector = true;
            dirtyDriection = true;
        }

        /// <summary>
        /// 反转当前线段的方向
        /// </summary>
        public LineSegment3 Reversal() => new LineSegment3(pointB, pointA);

        /// <summary>
        /// 获取空间中一个点到该线段的垂线点
        /// </summary>
        /// <param name="pointC">任意一个空间中的顶点</param>
        public Vector3 GetVerticalLine(Vector3 pointC)
        {
            // Projects C onto the line through A and B and clamps t to 0..1, giving the closest
            // point on the segment. With A=(0,0,0) and B=(4,0,0), C=(1,3,0) gives t=0.25 and
            // (1,0,0), while C=(6,1,0) clamps to B.
            var t = Mathf.Clamp01(Vector3.Dot(pointC - pointA, Vector) / Vector3.Dot(Vector, Vector));
            return pointA + Vector * t;
        }
    }
}
