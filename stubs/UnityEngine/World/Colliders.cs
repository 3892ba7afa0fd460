// Stand-in for the Unity engine (no Unity here): Collider, BoxCollider and CharacterController, with world bounds as axis-aligned boxes.
namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool isTrigger { get; set; }
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

        internal static int LayerOf(Collider c) => c.gameObject.layer;

        internal static Bounds FromMinMax(Vector3 min, Vector3 max) => new Bounds((min + max) * 0.5f, max - min);

        internal static float Comp(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        // An upright (or X/Z) capsule in the transform's space, as a world box.
        internal static Bounds CapsuleBounds(Transform t, Vector3 center, float radius, float height, int direction)
        {
            var s = t.lossyScale;
            s = new Vector3(System.MathF.Abs(s.x), System.MathF.Abs(s.y), System.MathF.Abs(s.z));
            float sa = Comp(s, direction), so = 0;
            for (int i = 0; i < 3; i++) if (i != direction) so = System.MathF.Max(so, Comp(s, i));
            float r = radius * so;
            float half = System.MathF.Max(height * sa * 0.5f - r, 0);
            var axis = t.TransformDirection(direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
            var c = t.TransformPoint(center);
            var a = c + axis * half; var b = c - axis * half;
            var e = new Vector3(r, r, r);
            return FromMinMax(Vector3.Min(a, b) - e, Vector3.Max(a, b) + e);
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            var t = transform;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                var local = center + new Vector3((i & 1) == 0 ? -size.x : size.x, (i & 2) == 0 ? -size.y : size.y, (i & 4) == 0 ? -size.z : size.z) * 0.5f;
                var w = t.TransformPoint(local);
                min = i == 0 ? w : Vector3.Min(min, w);
                max = i == 0 ? w : Vector3.Max(max, w);
            }
            return FromMinMax(min, max);
        }
    }

    // Move: free sideways and upward motion; the downward part is stopped by the first collider below
    // (a ray from the bottom of the capsule), which snaps the controller onto it and sets isGrounded.
    public partial class CharacterController : Collider
    {
        /// <summary>
        /// Fixed and read-only in this stub, unlike Unity, where center, radius, height and
        /// skinWidth can be set.
        /// </summary>
        public Vector3 center { get; } = Vector3.zero;
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        public float skinWidth { get; } = 0.08f;
        public bool isGrounded { get; private set; }

        internal override Bounds WorldBounds() => CapsuleBounds(transform, center, radius, height, 1);

        /// <summary>
        /// Returns nothing and never blocks sideways or upward motion, unlike Unity, whose Move
        /// collides in every direction and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var t = transform;
            var start = t.position;
            t.position = start + new Vector3(motion.x, motion.y > 0 ? motion.y : 0, motion.z);
            isGrounded = false;
            if (motion.y <= 0)
            {
                var b = bounds;
                var origin = new Vector3(b.center.x, b.center.y - b.extents.y + skinWidth, b.center.z);
                float reach = skinWidth - motion.y + 1e-3f;
                if (Physics.Cast(origin, Vector3.down, out var hit, reach, -1, QueryTriggerInteraction.Ignore, t))
                {
                    t.position += new Vector3(0, skinWidth - hit.distance, 0);
                    isGrounded = true;
                }
                else t.position += new Vector3(0, motion.y, 0);
            }
        }
    }
}
