/*
 * Scales each endpoint vector by its ratio weight from GetAdjacentRatioWeight and lerps
 * component-wise; equal weights reduce this to a plain Vector4.Lerp.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class Vector4GradientWeight : GradientWeight<Vector4>
    {
        protected internal override Vector4 GetAdjacentGradientMixWithWeight(GradientPoint<Vector4> point1, GradientPoint<Vector4> point2, float value)
        {
            float weight, nextWeight;
            weight = point1.GetAdjacentRatioWeight(point2, out nextWeight);
            return Vector4.Lerp(point1.y * weight, point2.y * nextWeight, value);
        }
    }
}
