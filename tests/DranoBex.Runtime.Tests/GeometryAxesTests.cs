/*
 * Checks MacroLibrary's transform and axis helpers against a two-level hierarchy whose numbers are
 * worked out in the comment on Child. The plain and matrix-based local-to-world conversions must
 * agree with each other and with their inverses. The axis helpers swap y and z, or move between a
 * Vector2 and the XZ plane.
 */
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryAxesTests
    {
        // Parent at (10,0,0), turned 90 degrees about Y (forward becomes +X, right becomes -Z), scaled 2;
        // child at local (0,0,1) with local scale (1,1,3): world position (12,0,0), lossy scale (2,2,6).
        static Transform Child()
        {
            EngineHost.Boot();
            var parent = new GameObject("Parent").transform;
            parent.position = new Vector3(10, 0, 0);
            parent.rotation = Quaternion.Euler(0, 90, 0);
            parent.localScale = new Vector3(2, 2, 2);
            var child = new GameObject("Child").transform;
            // false keeps the local values as given rather than keeping the child's world pose.
            child.SetParent(parent, false);
            child.localPosition = new Vector3(0, 0, 1);
            child.localScale = new Vector3(1, 1, 3);
            return child;
        }

        [Fact]
        public void ChildPointsGoToWorldAndBackThroughTheHierarchy()
        {
            var child = Child();
            GeometryAssert.Near(new Vector3(12, 0, 0), child.position);
            // (1,0,1) scaled by (2,2,6) is (2,0,6), turned it is (6,0,-2), moved it is (18,0,-2).
            GeometryAssert.Near(new Vector3(18, 0, -2), child.TransformVectorLocalToWorld(new Vector3(1, 0, 1)));
            // Each inverse must bring back the local point it started from.
            GeometryAssert.Near(new Vector3(1, 0, 1), child.TransformVectorWorldToLocal(new Vector3(18, 0, -2)));
            GeometryAssert.Near(new Vector3(18, 0, -2), child.TransformVectorLocalToWorldWithMatrix(new Vector3(1, 0, 1)));
            GeometryAssert.Near(new Vector3(1, 0, 1), child.TransformVectorWorldToLocalWithMatrix(new Vector3(18, 0, -2)));
        }

        [Fact]
        public void UpAxisSwapsAndXzPlaneConversions()
        {
            // Swapping y and z is its own inverse, so both directions give (1, 3, 2).
            GeometryAssert.Near(new Vector3(1, 3, 2), MacroTransferAxes.YupToZupAxes(new Vector3(1, 2, 3)));
            GeometryAssert.Near(new Vector3(1, 3, 2), MacroTransferAxes.ZupToYupAxes(new Vector3(1, 2, 3)));
            // A plane point's second coordinate becomes z and y is set to 0; the tuple form takes
            // doubles.
            GeometryAssert.Near(new Vector3(1, 0, 2), new Vector2(1, 2).UpwardPlaneToVector3());
            GeometryAssert.Near(new Vector3(1.5f, 0, -2.5f), (1.5, -2.5).UpwardPlaneToVector3());
            // Going back keeps x and z and drops y.
            GeometryAssert.Near(new Vector3(1, 3, 0), new Vector3(1, 2, 3).UpwardPlaneToVector2());
        }
    }
}
