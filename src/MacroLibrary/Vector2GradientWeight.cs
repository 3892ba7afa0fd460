/*
 * Scales each endpoint vector by its ratio weight from GetAdjacentRatioWeight and lerps
 * component-wise; equal weights reduce this to a plain Vector2.Lerp.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class Vector2GradientWeight : GradientWeight<Vector2>
    {
        protected internal override Vector2 GetAdjacentGradientMixWithWeight(GradientPoint<Vector2> point1, GradientPoint<Vector2> point2, float value)
        {
            float weight, nextWeight;
            weight = point1.GetAdjacentRatioWeight(point2, out nextWeight);
            return Vector2.Lerp(point1.y * weight, point2.y * nextWeight, value);
        }
    }
}
