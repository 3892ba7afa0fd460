using UnityEngine;

namespace DranoBex.Runtime.Type.SpatialAlgorithm
{
    public static partial class OctreeProfiler
    {
        /// <summary>
        /// The world position of a point, Transform, Component, GameObject or Bounds (its centre).
        /// </summary>
        private static Vector3 GetPosition<T>(T item)
        {
            switch (item)
            {
                case Vector3 point: return point;
                case Bounds bounds: return bounds.center;
                case Component component: return component.transform.position;
                case GameObject gameObject: return gameObject.transform.position;
                default: throw new System.ArgumentException($"No position for {typeof(T).Name}", nameof(item));
            }
        }
    }
}
