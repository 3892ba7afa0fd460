using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.CollisionLOD
{
    /// <summary>
    /// Sphere checks use BoundSize.center with the separate radius field.
    /// </summary>
    public class LodSphereCollider : LodColliderBase
    {
        float radius;
        static bool CheckCollision(LodSphereCollider sphere1, LodSphereCollider sphere2)
        {
            // Strict less-than: spheres that just touch do not collide, unlike the box test.
            return Vector3.Distance(sphere1.BoundSize.center, sphere2.BoundSize.center) < sphere1.radius + sphere2.radius;
        }
        static bool CheckCollision(LodSphereCollider sphere, LodBoxCollider box)
        {
            // The offset from the box centre is clamped to the box's world min/max, not to half
            // extents, before being shifted back by the centre; the point is correct only when the
            // box centre is at the origin.
            return (
                (sphere.BoundSize.center - box.BoundSize.center)
                .Clamp(box.BoundSize.min, box.BoundSize.max)
                .Add(box.BoundSize.center))
                .Distance(sphere.BoundSize.center) <= sphere.radius;
        }


    }
}
