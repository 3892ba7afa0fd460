using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class Vector4GradientWeight : GradientWeight<Vector4>
    {
        protected internal override Vector4 GetAdjacentGradientMixWithWeight(GradientPoint<Vector4> point1, GradientPoint<Vector4> point2, float value)
        {
            float wx1, wx2;
            // Each end value is scaled by its weight factor before the lerp. Equal weights give
            // both factors 1 and a plain lerp.
            wx1 = point1.GetAdjacentRatioWeight(point2, out wx2);
            return Vector4.Lerp(point1.y * wx1, point2.y * wx2, value);
        }
    }
}
