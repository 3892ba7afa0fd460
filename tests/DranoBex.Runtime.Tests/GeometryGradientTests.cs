/*
 * Exercises the gradient-weight collections, which keep points sorted by x and return a blended
 * value for any x, between the points or beyond them. The float, vector, colour and quaternion
 * variants share Add, Get, GetIndex, GetRange, Contains, Remove and Clear. They differ in how each
 * point's pair of weights acts on the blend: the weights scale the end values for floats and
 * vectors, become an exponent on t for colours, and are ignored for quaternions. An emptied
 * collection keeps one default point rather than none.
 */
using System;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryGradientTests
    {
        [Fact]
        public void FloatGradientKeepsPointsSortedAndBlendsNeighbours()
        {
            var g = new FloatGradientWeight();
            g.Add(new GradientPoint<float>(2, 10));
            g.Add(new GradientPoint<float>(0, 0));
            g.Add(new GradientPoint<float>(1, 4));
            // The points were added out of order, so this shows that Add inserts each point at its
            // sorted place.
            Assert.Equal(new[] { 0f, 1f, 2f }, g.Select(p => p.x).ToArray());
            // Between (0, 0) and (1, 4), x 0.5 lies halfway, which gives 2.
            Assert.Equal(2f, g.Get(0.5f), 5);
            // Between (1, 4) and (2, 10), x 1.5 gives 4 + 0.5 * 6 = 7.
            Assert.Equal(7f, g.Get(1.5f), 5);
            Assert.Equal(4f, g.Get(1f), 5);
            // Outside the range, Get clamps to the value of the nearest end point rather than
            // extrapolating.
            Assert.Equal(0f, g.Get(-1f), 5);
            Assert.Equal(10f, g.Get(5f), 5);
            // GetIndex returns the index of the first point whose x is greater than the query. An
            // x that sits exactly on a point (1) therefore gives the next index, 2. Below the
            // range the result is 0, and above it the result stays at the last index, 2.
            Assert.Equal(1, g.GetIndex(0.5f));
            Assert.Equal(2, g.GetIndex(1f));
            Assert.Equal(0, g.GetIndex(-1f));
            Assert.Equal(2, g.GetIndex(5f));
            // GetRange packs the smallest and largest x into a Vector2.
            Assert.Equal(new Vector2(0, 2), g.GetRange());

            // A point at an x already held replaces it; Contains looks at x alone.
            g.Add(new GradientPoint<float>(1, 9));
            Assert.Equal(3, g.Count);
            Assert.Equal(9f, g.Get(1f), 5);
            bool sameX = g.Contains(new GradientPoint<float>(1, 123)), otherX = g.Contains(new GradientPoint<float>(1.5f, 9));
            Assert.True(sameX);
            Assert.False(otherX);
        }

        [Fact]
        public void WeightsScaleTheEndsOfAFloatOrVectorBlend()
        {
            // Facing weights 1 and 3: shares 0.25 and 0.75, rescaled to 1/3 and 1.
            var g = new FloatGradientWeight { new GradientPoint<float>(0, 9, 1, 1), new GradientPoint<float>(2, 20, 3, 1) };
            // The rescaled shares multiply the end values: 9 / 3 = 3 and 20 * 1 = 20. Since x 1
            // lies halfway between the points, the blend is 11.5.
            Assert.Equal((3f + 20f) / 2, g.Get(1f), 4);
            var v3 = new Vector3GradientWeight { new GradientPoint<Vector3>(0, new Vector3(3, 0, 0), 1, 1), new GradientPoint<Vector3>(2, new Vector3(0, 6, 0), 3, 1) };
            // The same scaling applies per component: (3, 0, 0) / 3 = (1, 0, 0), blended halfway
            // with (0, 6, 0).
            GeometryAssert.Near(new Vector3(0.5f, 3, 0), v3.Get(1f));
            var v2 = new Vector2GradientWeight { new GradientPoint<Vector2>(0, new Vector2(0, 4)), new GradientPoint<Vector2>(4, new Vector2(8, 0)) };
            // Default weights give equal shares, rescaled to 1, so this is a plain lerp at t = 1 /
            // 4: (0, 4) + 0.25 * (8, -4) = (2, 3), compared with z 0.
            GeometryAssert.Near(new Vector3(2, 3, 0), v2.Get(1f));
            var v4 = new Vector4GradientWeight { new GradientPoint<Vector4>(0, new Vector4(0, 0, 0, 4)), new GradientPoint<Vector4>(2, new Vector4(2, 4, 6, 0)) };
            // Exact equality holds because the points halfway between these whole-number values
            // are exact in float.
            Assert.Equal(new Vector4(1, 2, 3, 2), v4.Get(1f));
        }

        [Fact]
        public void ColorWeightIsAnExponentAndQuaternionIgnoresWeights()
        {
            var black = new Color(0, 0, 0, 1);
            var white = new Color(1, 1, 1, 1);
            // Equal weights: shares 0.5, so t = 0.5 becomes 0.5^0.5.
            var c = new ColorGradientWeight { new GradientPoint<Color>(0, black), new GradientPoint<Color>(2, white) };
            float h = Mathf.Sqrt(0.5f);
            // Black to white in every channel gives h, and alpha stays 1 because both ends have
            // alpha 1.
            GeometryAssert.Near(new Color(h, h, h, 1), c.Get(1f));
            // Facing weights 1 and 3: the left share 0.25 gives 0.5^0.25.
            var skew = new ColorGradientWeight { new GradientPoint<Color>(0, black), new GradientPoint<Color>(2, white, 3, 1) };
            // Pow(0.5, 0.25) is about 0.841, lighter than the 0.707 of the even split.
            float q = Mathf.Pow(0.5f, 0.25f);
            GeometryAssert.Near(new Color(q, q, q, 1), skew.Get(1f));

            // A weight of 5 would skew a float blend, yet the rotation here is a plain halfway
            // turn: 45 degrees about Y.
            var r = new QuaternionGradientWeight { new GradientPoint<Quaternion>(0, Quaternion.identity, 1, 5), new GradientPoint<Quaternion>(1, Quaternion.Euler(0, 90, 0), 1, 1) };
            // Rotating forward (0, 0, 1) by 45 degrees about Y gives (sin 45, 0, cos 45), and both
            // equal h.
            GeometryAssert.Near(new Vector3(h, 0, h), r.Get(0.5f) * Vector3.forward);
        }

        [Fact]
        public void ClearAndRemoveLeaveOneDefaultPointWeightedOne()
        {
            var c = new ColorGradientWeight();
            // With no points, Get has nothing to index and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => c.Get(0));
            // An empty collection reports an inverted range: the largest float as its minimum and
            // the smallest as its maximum.
            Assert.Equal(new Vector2(float.MaxValue, float.MinValue), c.GetRange());

            c.Add(new GradientPoint<Color>(1, new Color(1, 0, 0, 1)));
            // Clear does not empty the collection; one point remains.
            c.Clear();
            Assert.Equal(1, c.Count);
            Assert.Equal(new Vector2(1, 1), c.Single().Weight);
            // The default point (x 0, clear colour, weights 1) and white at 2: an even split, 0.5^0.5 at x = 1.
            c.Add(new GradientPoint<Color>(2, new Color(1, 1, 1, 1)));
            float h = Mathf.Sqrt(0.5f);
            // Because the default point's alpha is 0, alpha also rises toward 1 and lands on h
            // like the other channels.
            GeometryAssert.Near(new Color(h, h, h, h), c.Get(1f));

            var f = new FloatGradientWeight { new GradientPoint<float>(3, 7) };
            // Unlike Contains, Remove needs the value to match as well as x, so (3, 8) is not
            // found.
            Assert.False(f.Remove(new GradientPoint<float>(3, 8)));
            Assert.True(f.Remove(new GradientPoint<float>(3, 7)));
            var left = f.Single();
            // Removing the only point leaves the default point at x 0 with weights 1, just as
            // Clear does.
            Assert.Equal(0f, left.x);
            Assert.Equal(new Vector2(1, 1), left.Weight);
        }

        [Fact]
        public void SmoothstepNormalisesClampsAndRaisesToK()
        {
            var g = new FloatGradientWeight();
            // (3 - 2) / (4 - 2) = 0.5, and raising that to k = 2 gives 0.25.
            Assert.Equal(0.25f, g.GetSmoothstep(2, 4, 3, 2), 5);
            // Values outside the edges clamp to 0 or 1 before the power is applied.
            Assert.Equal(1f, g.GetSmoothstep(2, 4, 5, 2), 5);
            Assert.Equal(0f, g.GetSmoothstep(2, 4, 1, 2), 5);
            // The two-argument form takes a t that is already normalised: 0.5 cubed is 0.125.
            Assert.Equal(0.125f, g.GetSmoothstep(0.5f, 3), 5);
        }
    }
}
