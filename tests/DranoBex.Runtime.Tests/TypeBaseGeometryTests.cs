/*
 * Checks the public members of LineSegment3 and LinearColorGradient. For the segment it covers the
 * derived length, vector and unit direction, the clamped closest point, and which endpoint each
 * setter moves. For the gradient it covers blending between sorted stops, holding the end colours,
 * inserting through the indexer, removing stops and copying.
 */
using System.Linq;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TypeBaseGeometryTests
    {
        [Fact]
        public void SegmentGivesLengthDirectionAndTheClosestPointOnIt()
        {
            var tilted = new LineSegment3(Vector3.zero, new Vector3(3, 4, 0));
            Assert.Equal(5f, tilted.Length);
            Assert.Equal(new Vector3(3, 4, 0), tilted.Vector);
            // Dirtection is Vector divided by Length: (3,4,0) / 5 gives (0.6,0.8,0).
            Assert.Equal(new Vector3(0.6f, 0.8f, 0), tilted.Dirtection);

            var seg = new LineSegment3(Vector3.zero, new Vector3(10, 0, 0));
            Assert.Equal(new Vector3(4, 0, 0), seg.GetVerticalLine(new Vector3(4, 3, 0)));
            // The projection is clamped to the segment, so a point past B returns B and a point
            // before A returns A.
            Assert.Equal(new Vector3(10, 0, 0), seg.GetVerticalLine(new Vector3(15, 1, 0)));
            Assert.Equal(Vector3.zero, seg.GetVerticalLine(new Vector3(-3, 2, 0)));

            // Setting Length keeps PointA and the direction, so PointB moves to A plus 5 along x.
            seg.Length = 5;
            Assert.Equal(new Vector3(5, 0, 0), seg.PointB);
            Assert.Equal(new Vector3(5, 0, 0), seg.GetVerticalLine(new Vector3(8, 3, 0)));
            // The new direction is normalised and the length 5 is kept, so (0,2,0) gives a Vector
            // of (0,5,0).
            seg.Dirtection = new Vector3(0, 2, 0);
            Assert.Equal(new Vector3(0, 5, 0), seg.Vector);
            seg.Vector = new Vector3(0, 0, 2);
            Assert.Equal(2f, seg.Length);
            // Moving PointA leaves PointB at (0,0,2), so the length becomes 3. Reversal swaps the
            // two ends.
            seg.PointA = new Vector3(0, 0, -1);
            Assert.Equal(3f, seg.Length);
            Assert.Equal(new Vector3(0, 0, -1), seg.Reversal().PointB);
        }

        [Fact]
        public void GradientBlendsBetweenStopsAndHoldsTheEndColours()
        {
            var gradient = new LinearColorGradient();
            gradient.SetColor(Color.red, 0);
            gradient.AddColor(new Color(0, 0, 1, 1), 1);
            // A second stop at key 1 does not displace the blue stop already there, as the reading
            // at 2 shows.
            gradient.AddColor(Color.green, 1);
            Assert.Equal(new Color(0.75f, 0, 0.25f, 1), gradient[0.25f]);
            Assert.Equal(Color.red, gradient[-1]);
            Assert.Equal(new Color(0, 0, 1, 1), gradient[2]);
            Assert.Equal(default(Color), LinearColorGradient.GetColor(new LinearColorGradient.ColorPair[0], 0.5f));

            // Writing through the indexer inserts a black stop at 0.5 and keeps the keys sorted,
            // so 0.75 lies halfway from black to blue.
            gradient[0.5f] = new Color(0, 0, 0, 1);
            Assert.Equal(new[] { 0f, 0.5f, 1f }, gradient.ColorGradient.Select(p => p.x));
            Assert.Equal(new Color(0, 0, 0.5f, 1), gradient.GetColor(0.75f));
            var copy = new LinearColorGradient();
            // The copy keeps its own three stops. Removing from the original, including at 0.3
            // where no stop exists, leaves the copy untouched.
            copy.CopyColorGradient(gradient);
            gradient.RemoveColor(0.5f);
            gradient.RemoveColor(0.3f);
            Assert.Equal(new[] { 0f, 1f }, gradient.ColorGradient.Select(p => p.x));
            Assert.Equal(3, copy.ColorGradient.Count());
        }
    }
}
