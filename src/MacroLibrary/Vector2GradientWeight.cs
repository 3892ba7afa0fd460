using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class Vector2GradientWeight : GradientWeight<Vector2>
    {
        protected internal override Vector2 GetAdjacentGradientMixWithWeight(GradientPoint<Vector2> point1, GradientPoint<Vector2> point2, float value)
        {
            float wx1, wx2;
            // Each end value is scaled by its weight factor before the lerp. Equal weights give
            // both factors 1 and a plain lerp.
            wx1 = point1.GetAdjacentRatioWeight(point2, out wx2);
            return Vector2.Lerp(point1.y * wx1, point2.y * wx2, value);
        }
    }
}
