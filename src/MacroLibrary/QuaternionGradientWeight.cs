/*
 * Blends two rotations with Quaternion.Lerp at the given fraction, without using the point
 * weights.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class QuaternionGradientWeight : GradientWeight<Quaternion>
    {
        protected internal override Quaternion GetAdjacentGradientMixWithWeight(GradientPoint<Quaternion> point1, GradientPoint<Quaternion> point2, float value) { return Quaternion.Lerp(point1.y, point2.y, value); }
    }
}
