using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryPhysicsTests
    {
        // A 2x2x2 box at the origin, on layer 3: it spans -1..1 on each axis.
        static BoxCollider Wall()
        {
            EngineHost.Boot();
            var box = new GameObject("Wall").AddComponent<BoxCollider>();
            box.size = new Vector3(2, 2, 2);
            box.gameObject.layer = 3;
            return box;
        }

        [Fact]
        public void OverlapChecksFindTheColliderInTheScene()
        {
            Wall();
            const int wallLayer = 1 << 3;
            var one = Vector3.one;
            Assert.True(MacroPhysics.CheckBox(new Vector3(1.5f, 0, 0), one, Quaternion.identity, wallLayer, QueryTriggerInteraction.UseGlobal));
            Assert.False(MacroPhysics.CheckBox(new Vector3(2.3f, 0, 0), one, Quaternion.identity, wallLayer, QueryTriggerInteraction.UseGlobal));
            // Turned 45 degrees about Y the box reaches 2.3 - sqrt(2) = 0.886 on X, inside the wall.
            Assert.True(MacroPhysics.CheckBox(new Vector3(2.3f, 0, 0), one, Quaternion.Euler(0, 45, 0), wallLayer, QueryTriggerInteraction.UseGlobal, false));
            Assert.False(MacroPhysics.CheckBox(new Vector3(1.5f, 0, 0), one, Quaternion.identity, 1, QueryTriggerInteraction.UseGlobal));

            // The segment at y = 2.2 passes 1.2 above the wall.
            Assert.True(MacroPhysics.CheckCapsule(new Vector3(-3, 2.2f, 0), new Vector3(3, 2.2f, 0), 1.3f, wallLayer, QueryTriggerInteraction.UseGlobal));
            Assert.True(MacroPhysics.CheckSphere(new Vector3(0, 2.5f, 0), 1.6f, wallLayer, QueryTriggerInteraction.UseGlobal, false));
            Assert.False(MacroPhysics.CheckSphere(new Vector3(0, 2.5f, 0), 1.6f, 1 << 4, QueryTriggerInteraction.UseGlobal));
        }

        [Fact]
        public void CheckIsCollisionUsesTheFirstColliderExtentsAroundItsCentre()
        {
            Wall();
            const int wallLayer = 1 << 3;
            // No collider: a box of half extents 1 around the probe; the parameterless form takes the default layers.
            var probe = new GameObject("Probe").transform;
            probe.position = new Vector3(1.9f, 0, 0);
            Assert.True(probe.CheckIsCollision(wallLayer));
            Assert.True(probe.CheckIsCollision());
            probe.position = new Vector3(2.1f, 0, 0);
            Assert.False(probe.CheckIsCollision(wallLayer));
            Assert.False(probe.CheckIsCollision());

            // A child collider 4 wide (on layer 0, outside the mask) 10 to the right gives half extents 2 around its centre.
            var part = new GameObject("Part").AddComponent<BoxCollider>();
            part.size = new Vector3(4, 4, 4);
            part.transform.SetParent(probe, false);
            part.transform.localPosition = new Vector3(10, 0, 0);
            probe.position = new Vector3(-7.1f, 0, 0);
            Assert.True(probe.CheckIsCollision(wallLayer));
            probe.position = new Vector3(-6.9f, 0, 0);
            Assert.False(probe.CheckIsCollision(wallLayer));
        }
    }
}
