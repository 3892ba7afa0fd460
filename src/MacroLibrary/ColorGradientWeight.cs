using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class ColorGradientWeight : GradientWeight<Color>
    {
        protected internal override Color GetAdjacentGradientMixWithWeight(GradientPoint<Color> point1, GradientPoint<Color> point2, float value)
        {
            float weight, nextWeight;
            // The weight is used as an exponent on the progress, not as a scale. For example,
            // weight=0.25 maps t=0.5 to about 0.84.
            weight = point1.GetAdjacentRarioSimpleWeight(point2, out nextWeight);
            return Color.Lerp(point1.y, point2.y, GetSmoothstep(value, weight));
        }
    }
}
