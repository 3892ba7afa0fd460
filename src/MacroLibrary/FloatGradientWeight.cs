/*
 * Blends two float gradient values by scaling each one by its ratio weight from
 * GetAdjacentRatioWeight and then lerping; equal weights give both a factor of 1, so the result is
 * a plain lerp.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class FloatGradientWeight : GradientWeight<float>
    {
        protected internal override float GetAdjacentGradientMixWithWeight(GradientPoint<float> point1, GradientPoint<float> point2, float value)
        {
            float weight, nextWeight;
            weight = point1.GetAdjacentRatioWeight(point2, out nextWeight);
            return Mathf.Lerp(point1.y * weight, point2.y * nextWeight, value);
        }
    }
}
