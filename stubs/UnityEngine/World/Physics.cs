// Stand-in for the Unity engine (no Unity here): Physics queries against the scene's collider bounds, RaycastHit, QueryTriggerInteraction, Collision, Rigidbody.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1 }

    public partial struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public partial class Collision { }

    public partial class Rigidbody : Component { }

    public static partial class Physics
    {
        /// <summary>
        /// Fixed at true here, while in Unity Physics.queriesHitTriggers can be set at run time and
        /// defaults to true.
        /// </summary>
        const bool QueriesHitTriggers = true;
        public const int DefaultRaycastLayers = -5;

        // Colliders of active objects that pass the layer mask and trigger setting.
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q, Transform ignoreUnder = null)
        {
            bool triggers = q == QueryTriggerInteraction.UseGlobal && QueriesHitTriggers;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.gameObject.activeInHierarchy) continue;
                if (c.isTrigger && !triggers) continue;
                if ((layerMask & (1 << Collider.LayerOf(c))) == 0) continue;
                if (ignoreUnder != null && c.transform.IsChildOf(ignoreUnder)) continue;
                yield return c;
            }
        }

        static float C(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Axis(int i, float s) => new Vector3(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0);

        /// <summary>
        /// Hits each collider's world bounding box rather than its shape. Unity tests the real
        /// shape, so hit points and normals can differ from Unity's.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);

        internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q, Transform ignoreUnder)
        {
            hitInfo = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            var d = direction.normalized;
            bool found = false;
            float best = maxDistance;
            foreach (var c in Candidates(layerMask, q, ignoreUnder))
            {
                if (!Slab(c.bounds, origin, d, out float t, out Vector3 n) || t > best) continue;
                if (found && t == best) continue;
                best = t; found = true;
                hitInfo = new RaycastHit { m_Collider = c, point = origin + d * t, normal = n, distance = t };
            }
            return found;
        }

        // Ray against an axis-aligned box: entry distance and the entry face's normal. An origin inside the box is no hit.
        static bool Slab(Bounds b, Vector3 o, Vector3 d, out float tMin, out Vector3 normal)
        {
            tMin = float.NegativeInfinity; normal = Vector3.zero;
            float tMax = float.PositiveInfinity;
            Vector3 min = b.center - b.extents, max = b.center + b.extents;
            for (int i = 0; i < 3; i++)
            {
                float oi = C(o, i), di = C(d, i), lo = C(min, i), hi = C(max, i);
                if (System.MathF.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                float near = System.MathF.Min(t1, t2), far = System.MathF.Max(t1, t2);
                if (near > tMin) { tMin = near; normal = Axis(i, di > 0 ? -1 : 1); }
                if (far < tMax) tMax = far;
                if (tMin > tMax) return false;
            }
            return tMin >= 0;
        }

        static float SqrDistance(Bounds b, Vector3 p) => (b.ClosestPoint(p) - p).sqrMagnitude;

        /// <summary>
        /// Like CheckCapsule and CheckBox, this tests bounding boxes, unlike Unity, which tests the
        /// collider shapes.
        /// </summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if (SqrDistance(c.bounds, position) <= radius * radius) return true;
            return false;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                // Squared distance from the segment to a box is convex along the segment: ternary search.
                var b = c.bounds;
                float lo = 0, hi = 1;
                for (int k = 0; k < 60; k++)
                {
                    float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                    if (SqrDistance(b, start + (end - start) * m1) <= SqrDistance(b, start + (end - start) * m2)) hi = m2; else lo = m1;
                }
                if (SqrDistance(b, start + (end - start) * ((lo + hi) / 2)) <= radius * radius) return true;
            }
            return false;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var a = new[] { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            foreach (var c in Candidates(layermask, queryTriggerInteraction))
                if (BoxOverlap(center, halfExtents, a, c.bounds)) return true;
            return false;
        }

        // Separating-axis test of an oriented box against an axis-aligned box.
        static bool BoxOverlap(Vector3 ca, Vector3 ea, Vector3[] a, Bounds b)
        {
            var t = b.center - ca;
            var eb = b.extents;
            var axes = new List<Vector3>(15) { Vector3.right, Vector3.up, Vector3.forward, a[0], a[1], a[2] };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    var x = Vector3.Cross(a[i], Axis(j, 1));
                    if (x.sqrMagnitude > 1e-10f) axes.Add(x);
                }
            foreach (var l in axes)
            {
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += System.MathF.Abs(Vector3.Dot(a[i], l)) * System.MathF.Abs(C(ea, i));
                    rb += System.MathF.Abs(C(l, i)) * C(eb, i);
                }
                if (System.MathF.Abs(Vector3.Dot(t, l)) > ra + rb) return false;
            }
            return true;
        }
    }
}
