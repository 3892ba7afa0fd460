/*
 * Covers the component that turns a GameObject toward a target, found by name or set directly, at
 * RotateSpeed degrees a second in fixed steps. The tests check the turn rate, the axis mask, the
 * added angle and the reversed direction. They also check that a missing, cleared or destroyed
 * target leaves the rotation alone without logging an exception.
 */
using DranoBex;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class PlayerLookAtTests : PlayerScene
    {
        /// <summary>
        /// A 0.25 s fixed step makes each turn easy to count: at 90 degrees a second, one step
        /// turns 22.5.
        /// </summary>
        public PlayerLookAtTests() => Time.fixedDeltaTime = 0.25f;

        // Fields are set before Awake, as a loaded scene has them.
        static LookAtSomething Looker(string targetName, float speed)
        {
            var go = new GameObject("Looker");
            go.SetActive(false);
            var look = go.AddComponent<LookAtSomething>();
            look.lookAtTargetName = targetName;
            look.RotateSpeed = speed;
            go.SetActive(true);
            return look;
        }

        [Fact]
        public void TurnsTowardTheNamedTargetAtItsDegreesPerSecond()
        {
            new GameObject("Beacon").transform.position = new Vector3(10, 0, 0);
            var look = Looker("Beacon", 90);

            // Two fixed steps of 0.25 s at 90 degrees a second.
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(0, 45, 0), look.transform.rotation);
            // Four more steps could turn a further 90 degrees, but the turn stops on the target's
            // bearing of 90.
            EngineHost.Frame(1f);
            NearRotation(new Vector3(0, 90, 0), look.transform.rotation);
        }

        [Fact]
        public void TurnsOnTheMaskedAxesPlusTheAddedAngle()
        {
            var target = new GameObject("Kite").transform;
            target.position = new Vector3(10, 10, 0);
            // A rate of 10000 finishes any turn in one step, so each frame shows the end pose.
            var look = Looker("", 10000);
            look.LookAtVector = Vector3.up;
            look.LookAtTarget = target;

            EngineHost.Frame(0.25f);
            // From the origin, the target at (10, 10, 0) puts forward along (1, 1, 0).
            Near(new Vector3(1, 1, 0).normalized, look.transform.forward);

            look.UseableRotateVector = new Vector3(0, 1, 0);
            look.AppedRotateAngle = new Vector3(0, 0, 30);
            EngineHost.Frame(0.25f);
            // Only the y mask is kept, so the 45 degree pitch toward the target is dropped,
            // leaving yaw 90 plus the added 30 on z.
            NearRotation(new Vector3(0, 90, 30), look.transform.rotation);

            look.ReversLookVector = true;
            EngineHost.Frame(0.25f);
            // Reversing turns the yaw 180 degrees away, so 90 becomes 270.
            NearRotation(new Vector3(0, 270, 30), look.transform.rotation);
        }

        [Fact]
        public void StaysStillWithoutATarget()
        {
            var lost = Looker("Nobody", 10000);
            var cleared = Looker("", 10000);
            cleared.LookAtTarget = new GameObject("Kite").transform;
            cleared.LookAtTarget.position = new Vector3(10, 0, 0);
            cleared.LookAtTarget = null;
            // A target destroyed after it was set (gone at the end of a frame with no fixed step).
            var orphan = Looker("", 10000);
            orphan.LookAtTarget = new GameObject("Kite").transform;
            orphan.LookAtTarget.position = new Vector3(10, 0, 0);
            Object.Destroy(orphan.LookAtTarget.gameObject);
            EngineHost.Frame(0.01f);

            // The captured frame contains a full fixed step, in which each looker would have
            // turned if it had a target.
            var log = TestLog.Capture(() => EngineHost.Frame(0.25f));
            Assert.Equal(Quaternion.identity, lost.transform.rotation);
            Assert.Equal(Quaternion.identity, cleared.transform.rotation);
            Assert.Equal(Quaternion.identity, orphan.transform.rotation);
            Assert.DoesNotContain("[Exception]", log);
        }
    }
}
