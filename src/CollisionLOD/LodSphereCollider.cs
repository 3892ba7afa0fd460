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
            // The offset from the box centre is clamped to the half extents and shifted back by
            // the centre, giving the box's point nearest the sphere centre.
            return (
                (sphere.BoundSize.center - box.BoundSize.center)
                .Clamp(-box.BoundSize.extents, box.BoundSize.extents)
                .Add(box.BoundSize.center))
                .Distance(sphere.BoundSize.center) <= sphere.radius;
        }


    }
}
