/*
 * Checks Bezier evaluation of RalneviaSpline and RalneviaRectSpline, open and looped, together
 * with the blend of colour, attach value and rotation along them. It also covers their measured
 * lengths and SplineBakeData's distance sums and time remapping. Near compares vectors to three
 * decimal places to absorb float rounding.
 */
using DranoBex.Runtime.RalneviaComponent.Spline;
using DranoBex.Runtime.Type.Base;
using UnityEngine;
using Xunit;
using Point = DranoBex.Runtime.Type.Base.RalneviaSpline.SplinePoint;
using RectPoint = DranoBex.Runtime.Type.Base.RalneviaRectSpline.RectSplinePoint;

namespace DranoBex.Runtime.Tests
{
    public class TypeBaseSplineTests
    {
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 3);
            Assert.Equal(expected.y, actual.y, 3);
            Assert.Equal(expected.z, actual.z, 3);
        }

        [Fact]
        public void SplineEvaluatesBezierSegmentsOpenAndLooped()
        {
            var spline = new RalneviaSpline
            {
                new Point(Vector3.zero, new Vector3(0, -4, 0), new Vector3(0, 4, 0)) { Color = Color.red, AttachValue = 1 },
                new Point(new Vector3(10, 0, 0), new Vector3(0, 4, 0), new Vector3(0, -4, 0)) { Color = new Color(0, 0, 1, 1), AttachValue = 3 },
            };
            // A segment uses the first point's second handle and the second point's first handle:
            // P0 (0,0,0), P1 (0,4,0), P2 (10,4,0), P3 (10,0,0). At 0.5 the weights 1/8, 3/8, 3/8,
            // 1/8 give (5,3,0), and at 0.75 they give (8.4375,2.25,0).
            Near(Vector3.zero, spline.EvaluatePosition(0));
            Near(new Vector3(5, 3, 0), spline.EvaluatePosition(0.5f));
            Near(new Vector3(8.4375f, 2.25f, 0), spline.EvaluatePosition(0.75f));
            Near(new Vector3(10, 0, 0), spline.EvaluatePosition(1));
            // Colour and attach value blend linearly: red to blue at 0.25 gives (0.75,0,0.25), and
            // halfway between 1 and 3 gives 2.
            Assert.Equal(new Color(0.75f, 0, 0.25f, 1), spline.EvaluateColor(0.25f));
            Assert.Equal(2f, spline.EvaluateAttachParam(0.5f), 4);

            // Looping adds a closing segment and splits t evenly over both, so 0.25 is the first
            // segment's middle. The return leg uses the downward handles and passes (5,-3,0).
            spline.CurveLoop = true;
            Near(new Vector3(5, 3, 0), spline.EvaluatePosition(0.25f));
            Near(new Vector3(5, -3, 0), spline.EvaluatePosition(0.75f));
            Near(Vector3.zero, spline.EvaluatePosition(1));
            Assert.Equal(new Color(0.5f, 0, 0.5f, 1), spline.EvaluateColor(0.75f));
        }

        [Fact]
        public void SplineRotationFollowsSquadAndLengthsFollowTheCurve()
        {
            var turning = new RalneviaSpline
            {
                new Point(Vector3.zero) { Rotation = Quaternion.identity },
                new Point(Vector3.forward) { Rotation = Quaternion.Euler(0, 90, 0) },
            };
            // The turn eases in: at a quarter of the time it has covered about 18.3 of 90 degrees,
            // not 22.5, while the midpoint reaches 45.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 18.28125f, 0), turning.EvaluateRotation(0.25f)) < 0.05f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 45, 0), turning.EvaluateRotation(0.5f)) < 0.05f);
            // Keys a full turn apart are nearly opposite quaternions; the blend stays a unit quaternion.
            var fullTurn = new RalneviaSpline
            {
                new Point(Vector3.zero) { Rotation = Quaternion.identity },
                new Point(Vector3.forward) { Rotation = Quaternion.Euler(0, 360, 0) },
            };
            var half = fullTurn.EvaluateRotation(0.5f);
            Assert.Equal(1f, Quaternion.Dot(half, half), 4);

            var line = new RalneviaSpline { new Point(Vector3.zero), new Point(new Vector3(4, 0, 0)), new Point(new Vector3(10, 0, 0)) };
            // With three points, t is split per segment. So 0.75 is the middle of the leg from 4
            // to 10, at x 7, and 0.5 is the second point, at length 4.
            Assert.Equal(10f, line.GetSplineRealLength(), 3);
            Assert.Equal(7f, line.GetSplineRealLength(0.75f, 10), 3);
            Assert.Equal(0.90625f, line.GetSplineRealLength(0.125f, 10), 3);
            Assert.Equal(4f, line.GetSplineRealLength(0.5f), 3);

            var corner = new RalneviaSpline { new Point(Vector3.zero), new Point(new Vector3(3, 4, 0)), new Point(new Vector3(3, 4, 12)) };
            // GetSplineLength adds straight distances between points, 5 plus 12. A single point
            // gives 0 and evaluates to itself.
            Assert.Equal(17f, corner.GetSplineLength(), 4);
            Assert.Equal(0f, new RalneviaSpline { new Point(Vector3.one) }.GetSplineLength());
            Near(Vector3.one, new RalneviaSpline { new Point(Vector3.one) }.EvaluatePosition(0.5f));
        }

        [Fact]
        public void RectSplineTurnsFromEachPointsAngleToTheNext()
        {
            var rect = new RalneviaRectSpline
            {
                new RectPoint(Vector2.zero) { EndHandleLocal = new Vector2(0, 0.4f), RotationEulerLocal = 0, AttachValue = 1 },
                new RectPoint(Vector2.right) { StartHandleLocal = new Vector2(0, 0.4f), RotationEulerLocal = 90, AttachValue = 3 },
            };
            // Handles are local offsets, so P1 is (0,0.4) and P2 is (1,0.4), which puts the
            // midpoint at (0.5,0.3).
            Near(new Vector2(0.5f, 0.3f), rect.EvaluatePosition(0.5f));
            // Rotation in degrees blends linearly, 22.5 at a quarter of the way from 0 to 90, and
            // the attach value reads 1.5.
            Assert.Equal(22.5f, rect.EvaluateRotation(0.25f), 3);
            Assert.Equal(90f, rect.EvaluateRotation(1), 3);
            Assert.Equal(1.5f, rect.EvaluateAttachParam(0.25f), 4);

            rect.CurveLoop = true;
            // The closing leg has no handles set, so it is straight and its middle is (0.5,0).
            // Rotation returns from 90 to 0, reaching 45 midway.
            Near(new Vector2(0.5f, 0), rect.EvaluatePosition(0.75f));
            Assert.Equal(45f, rect.EvaluateRotation(0.75f), 3);

            // With one point, every evaluation returns that point's values, and colour defaults to
            // white.
            var single = new RalneviaRectSpline { new RectPoint(Vector2.right) { RotationEulerLocal = 30 } };
            Near(Vector2.right, single.EvaluatePosition(0.5f));
            Assert.Equal(30f, single.EvaluateRotation(0.5f));
            Assert.Equal(Color.white, single.EvaluateColor(0.5f));
        }

        [Fact]
        public void BakeDataSumsGapsAndRemapsTimeByDistance()
        {
            var bake = new SplineBakeData();
            bake.BeginSumDistance();
            bake.BakeAddPoint(Vector3.zero);
            bake.BakeAddPoint(new Vector3(2, 0, 0));
            bake.BakeAddPoint(new Vector3(5, 0, 0));
            bake.EndSumDistance();
            // Gaps 2 and 3 sum to 5, and the looped total adds the 5 back to the start. The
            // averages divide these totals by 2 and 3 gaps.
            Assert.Equal(5, bake.BakeTotalDistance, 5);
            Assert.Equal(10, bake.BakeLoopTotalDistance, 5);
            Assert.Equal(2.5f, bake.BakeDistanceAverage, 5);
            Assert.Equal(10f / 3, bake.BakeLoopDistanceAverage, 5);

            bake.CalculateData();
            Assert.Equal(new[] { 0d, 2d, 5d }, new[] { bake[0].totalDistance, bake[1].totalDistance, bake[2].totalDistance });
            // bake[0].totalProportion is the first gap over the total, 2 / 5.
            Assert.Equal(0.4f, bake[0].totalProportion, 5);
            Assert.Equal(0f, bake.RemappingTime(0, false));
            // RemappingTime maps a distance fraction to a point index over the point count. 0.4 of
            // 5 is point 1, giving 1/3, and 0.7 is 3.5, halfway from 2 to 5, giving index 1.5 and
            // 0.5. Looped, 0.75 of 10 is 7.5, halfway along the closing gap, giving 2.5/3.
            Assert.Equal(1f / 3, bake.RemappingTime(0.4f, false), 4);
            Assert.Equal(0.5f, bake.RemappingTime(0.7f, false), 4);
            Assert.Equal(2.5f / 3, bake.RemappingTime(0.75f, true), 4);
        }
    }
}
