using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    [Serializable]
    public class ColorGradientWeight : GradientWeight<Color>
    {
        protected internal override Color GetAdjacentGradientMixWithWeight(GradientPoint<Color> point1, GradientPoint<Color> point2, float value)
        {
            float wx1, wx2;
            // The weight is used as an exponent on the progress, not as a scale. For example,
            // wx1=0.25 maps t=0.5 to about 0.84.
            wx1 = point1.GetAdjacentRarioSimpleWeight(point2, out wx2);
            return Color.Lerp(point1.y, point2.y, GetSmoothstep(value, wx1));
        }
    }
}
