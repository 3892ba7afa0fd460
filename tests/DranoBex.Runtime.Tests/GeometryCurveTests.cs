/*
 * Checks the curve and easing math of MacroCurve and MacroSmooth against values worked by hand.
 * GeometryAssert compares vectors and colours within a tolerance. The Bezier tests cover the
 * linear, quadratic and cubic forms for floats, vectors and colours, the normalised tangent, and
 * the degree-n form with its argument checks. The Catmull-Rom test checks that the curve passes
 * its two middle points and checks its tangent, normal and binormal frame. The easing tests run
 * every EasingMode at 0, 1 and a worked input for doubles and floats, then the int form and the
 * Back modes.
 */
using System;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    static class GeometryAssert
    {
        /// <summary>
        /// Checks each axis on its own within tol rather than by distance, and names both vectors
        /// on failure; a Vector2 argument widens to a Vector3 with z = 0.
        /// </summary>
        public static void Near(Vector3 expected, Vector3 actual, float tol = 1e-4f)
        {
            Assert.True(Math.Abs(expected.x - actual.x) <= tol && Math.Abs(expected.y - actual.y) <= tol && Math.Abs(expected.z - actual.z) <= tol,
                $"expected {expected.x}, {expected.y}, {expected.z} but got {actual.x}, {actual.y}, {actual.z}");
        }

        public static void Near(Color expected, Color actual, float tol = 1e-4f)
        {
            Assert.True(Math.Abs(expected.r - actual.r) <= tol && Math.Abs(expected.g - actual.g) <= tol && Math.Abs(expected.b - actual.b) <= tol && Math.Abs(expected.a - actual.a) <= tol,
                $"expected {expected.r}, {expected.g}, {expected.b}, {expected.a} but got {actual.r}, {actual.g}, {actual.b}, {actual.a}");
        }
    }

    public class GeometryCurveTests
    {
        [Fact]
        public void CubicBezierAtHalfWeighsThePointsOneThreeThreeOneEighths()
        {
            // At t = 0.5 the weights are 1/8, 3/8, 3/8, 1/8: (0 + 3 + 9 + 4) / 8 = 2.
            MacroCurve.BezierCurve3(0f, 1f, 3f, 4f, 0.5f, out float f);
            Assert.Equal(2f, f, 5);
            MacroCurve.BezierCurve3(new Vector2(0, 0), new Vector2(1, 2), new Vector2(3, 2), new Vector2(4, 0), 0.5f, out Vector2 v2);
            // y is (0 + 6 + 6 + 0) / 8 = 1.5, and x works as for the float.
            GeometryAssert.Near(new Vector3(2f, 1.5f, 0), v2);
            Vector3 p0 = new Vector3(0, 0, 0), p1 = new Vector3(1, 2, 0), p2 = new Vector3(3, 2, 0), p3 = new Vector3(4, 0, 0);
            MacroCurve.BezierCurve3(p0, p1, p2, p3, 0.5f, out Vector3 v3);
            GeometryAssert.Near(new Vector3(2f, 1.5f, 0), v3);
            MacroCurve.BezierCurve3(p0, p1, p2, p3, 0.5f, out Vector3 v3b, out Vector3 tangent);
            GeometryAssert.Near(new Vector3(2f, 1.5f, 0), v3b);
            // The control points are symmetric, so at the middle the curve moves straight along x.
            GeometryAssert.Near(new Vector3(1, 0, 0), tangent);
            MacroCurve.BezierCurve3(p0, p1, p2, p3, 0.25f, out Vector3 quarter, out Vector3 tangentQuarter);
            // 27/64 p0 + 27/64 p1 + 9/64 p2 + 1/64 p3; derivative 3(9/16 (p1-p0) + 6/16 (p2-p1) + 1/16 (p3-p2)) = (4.125, 3, 0).
            GeometryAssert.Near(new Vector3(58f / 64f, 72f / 64f, 0), quarter);
            // The tangent comes back normalised, so it is the derivative divided by its length.
            GeometryAssert.Near(new Vector3(4.125f, 3f, 0) / new Vector3(4.125f, 3f, 0).magnitude, tangentQuarter);
            // p0 and p1 coincide: no direction at t = 0, a zero tangent.
            MacroCurve.BezierCurve3(p0, p0, p2, p3, 0f, out Vector3 start, out Vector3 flat);
            GeometryAssert.Near(p0, start);
            GeometryAssert.Near(Vector3.zero, flat);
        }

        [Fact]
        public void LinearAndQuadraticBezierBlendEachType()
        {
            // (1 - t) a + t b: 0.75 * 2 + 0.25 * 6 = 3.
            MacroCurve.BezierCurve1(2f, 6f, 0.25f, out float l);
            Assert.Equal(3f, l, 5);
            MacroCurve.BezierCurve1(new Vector2(0, 4), new Vector2(4, 0), 0.25f, out Vector2 l2);
            GeometryAssert.Near(new Vector3(1, 3, 0), l2);
            MacroCurve.BezierCurve1(new Vector3(0, 0, 8), new Vector3(4, 0, 0), 0.75f, out Vector3 l3);
            // 0.25 * (0, 0, 8) + 0.75 * (4, 0, 0) = (3, 0, 2).
            GeometryAssert.Near(new Vector3(3, 0, 2), l3);
            MacroCurve.BezierCurve1(new Color(0, 0, 0, 1), new Color(1, 0.5f, 0, 1), 0.5f, out Color lc);
            // Colours blend per channel, alpha included.
            GeometryAssert.Near(new Color(0.5f, 0.25f, 0, 1), lc);

            // At 0.5 the weights are 1/4, 1/2, 1/4, so 4 / 2 = 2.
            MacroCurve.BezierCurve2(0f, 4f, 0f, 0.5f, out float q);
            Assert.Equal(2f, q, 5);
            MacroCurve.BezierCurve2(new Vector2(0, 0), new Vector2(1, 2), new Vector2(2, 0), 0.5f, out Vector2 q2);
            GeometryAssert.Near(new Vector3(1, 1, 0), q2);
            // (1-t)^2 = 0.5625, 2(1-t)t = 0.375, t^2 = 0.0625.
            MacroCurve.BezierCurve2(new Vector3(0, 0, 0), new Vector3(0, 8, 0), new Vector3(16, 0, 16), 0.25f, out Vector3 q3);
            // y is 0.375 * 8 = 3, while x and z are each 0.0625 * 16 = 1.
            GeometryAssert.Near(new Vector3(1, 3, 1), q3);
            MacroCurve.BezierCurve2(new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1), 0.5f, out Color qc);
            // Each channel takes one weight: red 1/4, green 1/2, blue 1/4.
            GeometryAssert.Near(new Color(0.25f, 0.5f, 0.25f, 1), qc);
        }

        [Fact]
        public void BezierOfDegreeNUsesBinomialWeightsAndRejectsBadInput()
        {
            var three = new[] { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(2, 0, 0) };
            // Three points make a quadratic, giving the same result as BezierCurve2 at 0.5.
            GeometryAssert.Near(new Vector3(1, 1, 0), MacroCurve.BezierCurve(three, 0.5f));
            // Degree 4 at t = 0.5: weights 1, 4, 6, 4, 1 over 16.
            var five = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 16, 0), new Vector3(3, 0, 0), new Vector3(4, 0, 32) };
            // x is (0 + 4 + 12 + 12 + 4) / 16 = 2, y is 6 * 16 / 16 = 6 and z is 32 / 16 = 2.
            GeometryAssert.Near(new Vector3(2, 6, 2), MacroCurve.BezierCurve(five, 0.5f));
            // At t = 0 only the first weight is not zero.
            GeometryAssert.Near(five[0], MacroCurve.BezierCurve(five, 0f));

            // A null list, a single point, or t outside 0 to 1 each throw ArgumentException.
            Assert.Throws<ArgumentException>(() => MacroCurve.BezierCurve(null, 0.5f));
            Assert.Throws<ArgumentException>(() => MacroCurve.BezierCurve(new[] { Vector3.zero }, 0.5f));
            Assert.Throws<ArgumentException>(() => MacroCurve.BezierCurve(three, -0.01f));
            Assert.Throws<ArgumentException>(() => MacroCurve.BezierCurve(three, 1.01f));
        }

        [Fact]
        public void CatmullRomPassesTheMiddlePointsWithItsFrame()
        {
            Vector3 v0 = new Vector3(0, 0, 0), v1 = new Vector3(1, 1, 0), v2 = new Vector3(2, 1, 0), v3 = new Vector3(3, 0, 0);
            // At 0.5, y is 0.5 * (2 + 0.5 - 0.25) = 1.125, and x is halfway between v1 and v2 at
            // 1.5.
            MacroCurve.CatmullRomCurve(v0, v1, v2, v3, 0.5f, out Vector3 p);
            GeometryAssert.Near(new Vector3(1.5f, 1.125f, 0), p);
            MacroCurve.CatmullRomCurve(v0, v1, v2, v3, 0f, out Vector3 atStart, out Vector3 startTangent);
            GeometryAssert.Near(v1, atStart);
            // The start velocity is half of v2 - v0, (1, 0.5, 0), which normalised is (2, 1, 0) /
            // sqrt 5.
            GeometryAssert.Near(new Vector3(2, 1, 0) / Mathf.Sqrt(5), startTangent);
            MacroCurve.CatmullRomCurve(v0, v1, v2, v3, 1f, out Vector3 atEnd);
            // At t = 1 the curve reaches v2.
            GeometryAssert.Near(v2, atEnd);

            MacroCurve.CatmullRomCurve(v0, v1, v2, v3, 0.5f, out Vector3 p2, out Vector3 tangent, out Vector3 normal, out Vector3 binormal);
            GeometryAssert.Near(new Vector3(1.5f, 1.125f, 0), p2);
            // At the symmetric middle the tangent is +x and the curve bends down, so the normal is
            // -y and tangent × normal gives the binormal -z.
            GeometryAssert.Near(new Vector3(1, 0, 0), tangent);
            GeometryAssert.Near(new Vector3(0, -1, 0), normal);
            GeometryAssert.Near(new Vector3(0, 0, -1), binormal);
            // At t = 0 the velocity (1, 0.5, 0) and acceleration (0, -1, 0) are not parallel: the normal is the
            // acceleration less its part along the velocity, (0.4, -0.8, 0), made unit length.
            MacroCurve.CatmullRomCurve(v0, v1, v2, v3, 0f, out _, out _, out Vector3 n0, out Vector3 b0);
            GeometryAssert.Near(new Vector3(1, -2, 0) / Mathf.Sqrt(5), n0);
            // The binormal is still tangent × normal: (2, 1, 0) × (1, -2, 0) / 5 = (0, 0, -1).
            GeometryAssert.Near(new Vector3(0, 0, -1), b0);
        }
    }

    public class GeometrySmoothTests
    {
        [Fact]
        public void EachEasingModeMapsTheEndsAndItsMidpoint()
        {
            // Each row holds a mode, an input and its hand-worked value, e.g. QuadraticInOut at
            // 0.25 is 2k² = 0.125, ExponentialIn at 0.5 is 2^(10(k - 1)) = 1/32, and ElasticOut at
            // 0.2 overshoots to 1.25.
            var expected = new (EasingMode mode, double k, double value)[]
            {
                (EasingMode.Linear, 0.5, 0.5),
                (EasingMode.QuadraticIn, 0.5, 0.25), (EasingMode.QuadraticOut, 0.5, 0.75), (EasingMode.QuadraticInOut, 0.25, 0.125),
                (EasingMode.CubicIn, 0.5, 0.125), (EasingMode.CubicOut, 0.5, 0.875), (EasingMode.CubicInOut, 0.75, 0.9375),
                (EasingMode.QuarticIn, 0.5, 0.0625), (EasingMode.QuarticOut, 0.5, 0.9375), (EasingMode.QuarticInOut, 0.25, 0.03125),
                (EasingMode.QuinticIn, 0.5, 0.03125), (EasingMode.QuinticOut, 0.5, 0.96875), (EasingMode.QuinticInOut, 0.75, 0.984375),
                (EasingMode.SinusoidalIn, 0.5, 1 - Math.Sqrt(0.5)), (EasingMode.SinusoidalOut, 0.5, Math.Sqrt(0.5)), (EasingMode.SinusoidalInOut, 0.25, 0.5 - Math.Sqrt(0.5) / 2),
                (EasingMode.ExponentialIn, 0.5, 1.0 / 32), (EasingMode.ExponentialOut, 0.5, 31.0 / 32), (EasingMode.ExponentialInOut, 0.25, 1.0 / 64),
                (EasingMode.CircularIn, 0.5, 1 - Math.Sqrt(0.75)), (EasingMode.CircularOut, 0.5, Math.Sqrt(0.75)), (EasingMode.CircularInOut, 0.25, (1 - Math.Sqrt(0.75)) / 2),
                (EasingMode.ElasticIn, 0.2, 1.0 / 256), (EasingMode.ElasticOut, 0.2, 1.25), (EasingMode.ElasticInOut, 0.5, 0.5),
                (EasingMode.BackIn, 0.5, 0.25 * (2.70158 * 0.5 - 1.70158)),
                (EasingMode.BounceIn, 0.5, 0.234375), (EasingMode.BounceOut, 0.5, 0.765625),
                (EasingMode.BounceInOut, 0.25, 0.1171875), (EasingMode.BounceInOut, 0.75, 0.8828125),
                (EasingMode.BackOut, 0.5, 1 + 0.25 * (1.70158 - 2.70158 * 0.5)),
                (EasingMode.BackInOut, 0.25, 0.5 * 0.25 * ((1.70158 * 1.525 + 1) * 0.5 - 1.70158 * 1.525)),
            };
            foreach (var (mode, k, value) in expected)
            {
                // Every mode must also map 0 to 0 and 1 to 1, and the float overload must match
                // the double one to five places.
                Assert.True(Math.Abs(k.SwitchEasing(mode) - value) < 1e-9, $"{mode}({k}) = {k.SwitchEasing(mode)}, expected {value}");
                Assert.True(Math.Abs(((double)0).SwitchEasing(mode)) < 1e-9, $"{mode}(0)");
                Assert.True(Math.Abs(((double)1).SwitchEasing(mode) - 1) < 1e-9, $"{mode}(1)");
                Assert.Equal((float)value, ((float)k).SwitchEasing(mode), 5);
            }
            // The set of listed modes must be as large as the enum, so a mode without a row fails;
            // BounceInOut is listed twice and counts once.
            Assert.Equal(Enum.GetValues(typeof(EasingMode)).Length, new System.Collections.Generic.HashSet<EasingMode>(Array.ConvertAll(expected, e => e.mode)).Count);
        }

        [Fact]
        public void IntEasingScalesIntoTheRangeAndTruncatesTowardZero()
        {
            // 5 in 0 to 10 is 0.5, eased to 0.25, scaled to 2.5 and cut to 2.
            Assert.Equal(2, 5.SwitchEasing(0, 10, EasingMode.QuadraticIn));
            // An input past either end of the range gives that end.
            Assert.Equal(20, 30.SwitchEasing(10, 20, EasingMode.QuadraticIn));
            Assert.Equal(10, 3.SwitchEasing(10, 20, EasingMode.QuadraticIn));
            // -5 in -10 to 0 gives -10 + 2.5 = -7.5, which truncates toward zero to -7.
            Assert.Equal(-7, (-5).SwitchEasing(-10, 0, EasingMode.QuadraticIn));
        }

        [Fact]
        public void BackOutAndBackInOutOvershootTheirEnds()
        {
            // With k - 1 = -0.5, (k - 1)² = 0.25 multiplies 1.70158 - 2.70158 * 0.5, and 1 is
            // added.
            Assert.Equal(1 + 0.25 * (1.70158 - 2.70158 * 0.5), MacroSmooth.BackOut(0.5), 9);
            double s = 1.70158 * 1.525;
            Assert.Equal(0.5 * 0.25 * ((s + 1) * 0.5 - s), MacroSmooth.BackInOut(0.25), 9);
            // The second half mirrors the first: BackInOut(0.75) is 1 - BackInOut(0.25).
            Assert.Equal(1 - 0.5 * 0.25 * ((s + 1) * 0.5 - s), MacroSmooth.BackInOut(0.75), 9);
        }
    }
}
