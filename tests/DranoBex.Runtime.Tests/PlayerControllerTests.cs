/*
 * Drives the character controllers through EngineHost frames with scripted Input and checks the
 * resulting positions and rotations, traced from a 0.5 s frame. PlayerScene gives each test a
 * fresh world and cleared input, and puts back the cursor, screen size and fixed step afterwards,
 * since the controller and some tests change them. Positions follow one pattern: a frame adds a
 * force times dt to the velocity and then moves by velocity times dt, so from rest the first move
 * is force x 0.25.
 */
using System;
using DranoBex.Runtime.PlayerController;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    // A fresh world per test; input, cursor, screen and the fixed step are put back afterwards.
    public abstract class PlayerScene : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so every test boots its own world.
        /// </summary>
        protected PlayerScene() { EngineHost.Boot(); Input.Reset(); }

        public void Dispose()
        {
            Input.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.width = 1920;
            Screen.height = 1080;
            Time.fixedDeltaTime = 0.02f;
        }

        /// <summary>
        /// Compares by distance, so float error below the tolerance passes.
        /// </summary>
        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

        /// <summary>
        /// Compares by the angle between rotations, so Euler forms such as -85 and 275 both match.
        /// </summary>
        protected static void NearRotation(Vector3 expectedEuler, Quaternion actual) =>
            Assert.True(Quaternion.Angle(Quaternion.Euler(expectedEuler), actual) < 0.05f, $"expected {expectedEuler}, got {actual.eulerAngles}");

        // A 100 x 100 floor whose top face is y = 0.
        protected static BoxCollider Ground(int layer = 0)
        {
            // The layer lets a test put ground outside the ray's mask.
            var go = new GameObject("Ground") { layer = layer };
            go.transform.position = new Vector3(0, -0.5f, 0);
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(100, 1, 100);
            return box;
        }
    }

    public class PlayerControllerTests : PlayerScene
    {
        /// <summary>
        /// The cursor is already locked right after this returns, with no frame run.
        /// </summary>
        static T Spawn<T>(Vector3 at) where T : RalneviaCharactorController
        {
            var go = new GameObject("Player");
            go.transform.position = at;
            return go.AddComponent<T>();
        }

        [Fact]
        public void WalksForwardSidewaysAndUpFromTheAxesAndKeys()
        {
            var player = Spawn<RalneviaCharactorController>(Vector3.zero);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Input.SetAxis("Vertical", 1);
            Input.SetAxis("Horizontal", 1);
            Input.SetKey(KeyCode.Space, true);

            EngineHost.Frame(0.5f);

            // Force: the unit diagonal at speed 10, plus 0.981 x 10 up for Space, less gravity 0.981 x 0.5;
            // from rest the first frame's velocity is force x dt, moving force x dt x dt.
            float side = Mathf.Sqrt(0.5f) * 10f * 0.25f;
            // side is about 1.768; y is 9.3195 x 0.25, about 2.330.
            Near(new Vector3(side, (9.81f - 0.4905f) * 0.25f, side), player.transform.position);
        }

        [Fact]
        public void SpeedFollowsRunCrouchAndTheLimits()
        {
            Ground();
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            // With drag 0 the velocity only grows, so each frame's move is the running velocity
            // times 0.5.
            player.DragForce = 0;
            Input.SetAxis("Vertical", 1);

            // Without drag each frame adds force x dt to the velocity: run 20 gives 10, moving 5.
            Input.SetKey(KeyCode.LeftShift, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 1, 5), player.transform.position);

            // Crouch 6: velocity 13.
            Input.SetKey(KeyCode.LeftControl, true);
            EngineHost.Frame(0.5f);
            // Control wins over the still-held Shift: 10 + 6 x 0.5 = 13, and z is 5 + 6.5 = 11.5.
            Near(new Vector3(0, 1, 11.5f), player.transform.position);

            // Speed 30 is held to LimitSpeed 20: velocity 23.
            Input.Reset();
            // Reset releases both keys, so the plain speed, now 30, applies.
            Input.SetAxis("Vertical", 1);
            player.NormalSpeed = 30;
            EngineHost.Frame(0.5f);
            // 13 + 20 x 0.5 = 23, and z is 11.5 + 11.5 = 23.
            Near(new Vector3(0, 1, 23), player.transform.position);
        }

        [Fact]
        public void DragCarriesTheLastVelocity()
        {
            Ground();
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            // DragForce keeps its default, the drag of 1 that the figures below use.
            Input.SetAxis("Vertical", 1);

            // Velocity 10 x 0.5 = 5, moving 2.5; then 5 + (10 - velocity 5 x drag 1) x 0.5 = 7.5, moving 3.75.
            EngineHost.Frame(0.5f);
            Assert.Equal(2.5f, player.transform.position.z, 3);
            EngineHost.Frame(0.5f);
            Assert.Equal(6.25f, player.transform.position.z, 3);
        }

        [Fact]
        public void FallSpeedIsClampedAlongGravityOnly()
        {
            var player = Spawn<RalneviaCharactorController>(Vector3.zero);
            // A gravity of length 10 makes the downward part 5 per 0.5 s frame, larger than the
            // limit of 2.
            player.GravityDirection = new Vector3(0, -10, 0);
            player.LimitFallSpeed = 2;
            player.DragForce = 0;
            Input.SetAxis("Vertical", 1);

            // Gravity x dt is 5 down, clamped to 2; the forward 10 stays: velocity (0, -1, 5).
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, -0.5f, 2.5f), player.transform.position);

            // Rising (Space: 10 x 10 up, less 5) is not clamped while ClampFallByGravityDir is set:
            // velocity (0, 46.5, 5)...
            Input.SetAxis("Vertical", 0);
            Input.SetKey(KeyCode.Space, true);
            EngineHost.Frame(0.5f);
            // -1 + (100 - 5) x 0.5 = 46.5 lifts y from -0.5 to 22.75, and the forward 5 adds 2.5
            // to z.
            Near(new Vector3(0, 22.75f, 5), player.transform.position);

            // ...and is clamped to 2 once it is not: velocity (0, 47.5, 5).
            player.ClampFallByGravityDir = false;
            EngineHost.Frame(0.5f);
            // With the flag off, the whole vertical 95 is held to 2: 46.5 + 1 = 47.5, and y is
            // 22.75 + 23.75.
            Near(new Vector3(0, 46.5f, 7.5f), player.transform.position);
        }

        [Fact]
        public void JumpsOnlyFromTheGround()
        {
            Ground();
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            player.DragForce = 0;
            // Standing still on the ground for a frame keeps y at 1.
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 1, 0), player.transform.position);

            // The grounded frame left velocity -0.24525 (gravity 0.981 x 0.5 x dt); the jump adds
            // (sqrt(0.981) x 10 - 0.4905) x dt.
            Input.SetButton("Jump", true);
            EngineHost.Frame(0.5f);
            // sqrt(0.981) x 10 is about 9.905, so v is about 4.462 and y about 3.231.
            float v = (Mathf.Sqrt(0.981f) * 10f - 0.4905f) * 0.5f - 0.24525f, y = 1 + v * 0.5f;
            Assert.Equal(y, player.transform.position.y, 3);

            // The jump carries on rising in the next frames; pressed in the air it adds nothing.
            Input.SetButton("Jump", false);
            EngineHost.Frame(0.5f);
            // Each frame in the air takes 0.24525 from the velocity before the move.
            y += (v -= 0.24525f) * 0.5f;
            Assert.Equal(y, player.transform.position.y, 3);
            Input.SetButton("Jump", true);
            EngineHost.Frame(0.5f);
            // Pressing Jump in the air changes nothing: the step is the same as without it.
            Assert.Equal(y + (v - 0.24525f) * 0.5f, player.transform.position.y, 3);
        }

        [Fact]
        public void MouseLookTurnsTheTargetPerAxisWithinThePitchClamp()
        {
            var player = Spawn<RalneviaThirdPlayerController>(Vector3.zero);
            Input.SetAxis("Mouse Y", 1);
            Input.SetAxis("Mouse X", 0.9f);

            // Pitch -200 x 0.5 = -100 is held at -85; yaw 200 x 0.9 x 0.5 = 90.
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(-85, 90, 0), player.transform.rotation);

            var head = new GameObject("Head").transform;
            head.SetParent(player.transform, false);
            // With a head target, the accumulated angles (yaw 90 + 90 = 180, pitch still held at
            // -85) land on the head, and the body keeps its previous rotation.
            player.RotateTransformTarget = head;
            player.RigidBodyRotateControlAxis = new Bool3(false, true, false);
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(-85, 90, 0), player.transform.rotation);
            NearRotation(new Vector3(-85, 180, 0), head.rotation);

            // Walking follows the head: its forward (0, sin 85, -cos 85) flattened, force 10 from rest for 0.5 s.
            Input.Reset();
            Input.SetAxis("Vertical", 1);
            player.DragForce = 0;
            var before = player.transform.position;
            EngineHost.Frame(0.5f);
            var step = player.transform.position - before;
            Assert.Equal(0f, step.x, 3);
            // The flattened direction keeps its short length: the step is -cos 85 x 2.5, about
            // -0.218, not -2.5, and x stays 0.
            Assert.Equal(-Mathf.Cos(85 * Mathf.Deg2Rad) * 2.5f, step.z, 3);

            Input.Reset();
            // E rolls the head by -25 in one 0.5 s frame while all three axes are controlled;
            // LockViewRoll brings the roll back to 0.
            Input.SetKey(KeyCode.E, true);
            player.RigidBodyRotateControlAxis = new Bool3(true, true, true);
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(-85, 180, -25), head.rotation);
            player.LockViewRoll = true;
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(-85, 180, 0), head.rotation);
        }

        [Fact]
        public void MoveModeIsChosenByNameAndReportsItsChange()
        {
            var player = Spawn<RalneviaCharactorController>(Vector3.zero);
            player.DragForce = 0;
            int walkActions = 0, hovers = 0, changes = 0;
            // Actions are kept per mode name, and both actions added to Hover run.
            player.AddMoveModeAction(RalneviaCharactorController.NormalWalkMode, () => walkActions++);
            player.AddMoveModeAction("Hover", () => hovers++);
            player.AddMoveModeAction("Hover", () => hovers += 10);
            EngineHost.Frame(0.5f);
            // Subscribed only now, after the first walk frame that raised walkActions to 1.
            player.OnMoveModeChange += c => { Assert.Same(player, c); changes++; };
            Input.SetAxis("Vertical", 1);

            player.EnterModeMode("Hover");
            var log = TestLog.Capture(() => EngineHost.Frames(2, 0.5f));
            Assert.Equal(1, changes);
            // Two Hover frames each run both actions, 2 x (1 + 10) = 22, and the walk action does
            // not run.
            Assert.Equal(22, hovers);
            Assert.Equal(1, walkActions);
            // Hover's actions replace the walk, so the held Vertical axis moves nothing and builds
            // no velocity.
            Assert.Equal(0f, player.transform.position.z, 3);
            Assert.DoesNotContain("[Exception]", log);

            // A mode name with no actions gives false and a null action.
            Assert.False(player.GetMoveModeAction("Run", out var none));
            Assert.Null(none);

            player.EnterModeMode(RalneviaCharactorController.NormalWalkMode);
            EngineHost.Frame(0.5f);
            Assert.Equal(2, changes);
            Assert.Equal(2, walkActions);
            // One walk frame from rest: 10 x 0.5 = 5, moving 2.5.
            Assert.Equal(2.5f, player.transform.position.z, 3);
        }

        [Fact]
        public void PhysicsRunsInTheLoopUpdateStateModeSelects()
        {
            Ground();
            // A 0.25 fixed step gives two fixed steps per 0.5 s frame.
            Time.fixedDeltaTime = 0.25f;
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            player.DragForce = 0;
            player.UpdateStateMode = UpdateState.Update;
            Input.SetAxis("Vertical", 1);
            EngineHost.Frame(0.5f);
            // In Update mode a frame moves as in the other tests: velocity 5, z 2.5.
            Assert.Equal(2.5f, player.transform.position.z, 3);

            // Fixed steps run before Update, so the input of one frame acts in the next frame's
            // first step only (velocity 5 + 10 x 0.25); the velocity 5 carries through both.
            player.UpdateStateMode = UpdateState.FixedUpdate;
            EngineHost.Frame(0.5f);
            // Neither step has new input: 5 x 0.25, twice, adds 2.5.
            Assert.Equal(5f, player.transform.position.z, 3);
            EngineHost.Frame(0.5f);
            // The first step lifts the velocity to 7.5, which both steps carry: 5 + 7.5 x 0.5 =
            // 8.75.
            Assert.Equal(8.75f, player.transform.position.z, 3);
        }

        [Fact]
        public void GroundIsFoundByARayDownFromTheBody()
        {
            Ground();
            var ledge = Ground(3);
            ledge.transform.position = new Vector3(200, -0.5f, 0);
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));

            // The first check reports a change from not grounded; the repeat reports none.
            Assert.True(player.IsTouchingGround(out bool changed));
            Assert.True(changed);
            Assert.True(player.IsTouchingGround(out changed));
            Assert.False(changed);

            player.transform.position = new Vector3(0, 5, 0);
            // At y 5 the ray no longer reaches the floor, and the flip is reported.
            Assert.False(player.IsTouchingGround(out changed));
            Assert.True(changed);

            // Layer 3 is outside the ray's mask (layer 0 only).
            player.transform.position = new Vector3(200, 1, 0);
            Assert.False(player.IsTouchingGround(out _));
            // Setting the mask to layer 3's bit lets the ray hit the ledge.
            player.IKRayLayerMask = 1 << 3;
            Assert.True(player.IsTouchingGround(out _));
        }

        [Fact]
        public void CursorStaysLockedWhileAskedAndUnlocksOnQuit()
        {
            var player = Spawn<RalneviaCharactorController>(Vector3.zero);
            Assert.False(Cursor.visible);
            // The next frame locks the cursor again while LockMouseCursor holds.
            RalneviaCharactorController.UnlockCursor();
            EngineHost.Frame();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            Application.Quit();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            // With LockMouseCursor off, frames leave the cursor free.
            player.LockMouseCursor = false;
            EngineHost.Frame();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            RalneviaCharactorController.SetLockCursor(true);
            // With the player inactive, Quit no longer frees the cursor that SetLockCursor(true)
            // locked.
            player.gameObject.SetActive(false);
            Application.Quit();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }
    }
}
