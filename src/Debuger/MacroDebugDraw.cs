using UnityEngine;

namespace DranoBex.Runtime.Debuger
{
    /// <summary>
    /// Wire shapes drawn with Debug.DrawLine, for the scene view while debugging.
    /// </summary>
    public static class MacroDebugDraw
    {
        public static void DebugDrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) => Debug.DrawLine(start, end, color, duration);
        /// <summary>The hit's normal from its point, as long as the largest side of size.</summary>
        public static void DebugDrawLine(RaycastHit hit, Vector3 size, Color? color = null, float duration = 0f)
            => DebugDrawLine(hit.point, hit.point + hit.normal * Mathf.Max(size.x, size.y, size.z), color ?? Color.white, duration);

        /// <summary>A box of the given half extents, turned by orientation.</summary>
        public static void DrawBoxHF(Vector3 center, Quaternion orientation, Vector3 halfExtents, Color color, float duration = 0f)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z);
            for (int i = 0; i < 8; i++)
                for (int bit = 1; bit < 8; bit <<= 1)
                    if ((i & bit) == 0) DebugDrawLine(corners[i], corners[i | bit], color, duration);
        }
        public static void DrawBox(Vector3 center, Vector3 size, Color? color = null, float duration = 0f)
            => DrawBoxHF(center, Quaternion.identity, size * 0.5f, color ?? Color.white, duration);

        /// <summary>A flat square of the given size, lying in the plane that rotation turns the XZ plane to.</summary>
        public static void DrawPlane(Vector3 center, Quaternion rotation, Vector3 size, Color color, float duration = 0f)
        {
            Vector3 a = rotation * new Vector3(size.x * 0.5f, 0, 0), b = rotation * new Vector3(0, 0, size.z * 0.5f);
            DebugDrawLine(center - a - b, center + a - b, color, duration);
            DebugDrawLine(center + a - b, center + a + b, color, duration);
            DebugDrawLine(center + a + b, center - a + b, color, duration);
            DebugDrawLine(center - a + b, center - a - b, color, duration);
        }

        /// <summary>A circle around the up axis.</summary>
        public static void DrawCircleUp(Vector3 center, Color color, float radius, int segments = 24, float duration = 0f)
            => DrawCircle(center, Quaternion.identity, radius, color, segments, duration);
        static void DrawCircle(Vector3 center, Quaternion rotation, float radius, Color color, int segments, float duration)
        {
            for (int i = 0; i < segments; i++)
            {
                float a0 = i * 2 * Mathf.PI / segments, a1 = (i + 1) * 2 * Mathf.PI / segments;
                DebugDrawLine(center + rotation * new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * radius, center + rotation * new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * radius, color, duration);
            }
        }
        /// <summary>A wire sphere: three circles, one per axis plane.</summary>
        public static void DrawSpere(Vector3 center, Quaternion rotation, float radius, Color color, float duration = 0f)
        {
            DrawCircle(center, rotation, radius, color, 24, duration);
            DrawCircle(center, rotation * Quaternion.Euler(90, 0, 0), radius, color, 24, duration);
            DrawCircle(center, rotation * Quaternion.Euler(0, 0, 90), radius, color, 24, duration);
        }
    }
}
