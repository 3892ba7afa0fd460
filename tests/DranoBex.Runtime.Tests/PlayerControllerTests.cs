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

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

        protected static void NearRotation(Vector3 expectedEuler, Quaternion actual) =>
            Assert.True(Quaternion.Angle(Quaternion.Euler(expectedEuler), actual) < 0.05f, $"expected {expectedEuler}, got {actual.eulerAngles}");

        // A 100 x 100 floor whose top face is y = 0.
        protected static BoxCollider Ground(int layer = 0)
        {
            var go = new GameObject("Ground") { layer = layer };
            go.transform.position = new Vector3(0, -0.5f, 0);
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(100, 1, 100);
            return box;
        }
    }

    public class PlayerControllerTests : PlayerScene
    {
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
            // the first frame moves force x dt.
            float side = Mathf.Sqrt(0.5f) * 10f * 0.5f;
            Near(new Vector3(side, (9.81f - 0.4905f) * 0.5f, side), player.transform.position);
        }

        [Fact]
        public void SpeedFollowsRunCrouchAndTheLimits()
        {
            Ground();
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            player.DragForce = 0;
            Input.SetAxis("Vertical", 1);

            Input.SetKey(KeyCode.LeftShift, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 1, 10), player.transform.position);

            Input.SetKey(KeyCode.LeftControl, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 1, 13), player.transform.position);

            Input.Reset();
            Input.SetAxis("Vertical", 1);
            player.NormalSpeed = 30;
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 1, 23), player.transform.position);
        }

        [Fact]
        public void DragCarriesTheLastVelocity()
        {
            Ground();
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            Input.SetAxis("Vertical", 1);

            EngineHost.Frame(0.5f);
            Assert.Equal(5f, player.transform.position.z, 3);
            // (10 - velocity 5 x drag 1) x 0.5
            EngineHost.Frame(0.5f);
            Assert.Equal(7.5f, player.transform.position.z, 3);
        }

        [Fact]
        public void FallSpeedIsClampedAlongGravityOnly()
        {
            var player = Spawn<RalneviaCharactorController>(Vector3.zero);
            player.GravityDirection = new Vector3(0, -10, 0);
            player.LimitFallSpeed = 2;
            player.DragForce = 0;
            Input.SetAxis("Vertical", 1);

            // Gravity x dt is 5 down, clamped to 2; the forward 10 stays.
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, -1, 5), player.transform.position);

            // Rising (Space: 10 x 10 up, less 5) is not clamped while ClampFallByGravityDir is set...
            Input.SetAxis("Vertical", 0);
            Input.SetKey(KeyCode.Space, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 46.5f, 5), player.transform.position);

            // ...and is clamped to 2 once it is not.
            player.ClampFallByGravityDir = false;
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 47.5f, 5), player.transform.position);
        }

        [Fact]
        public void JumpsOnlyFromTheGround()
        {
            Ground();
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            player.DragForce = 0;
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 1, 0), player.transform.position);

            Input.SetButton("Jump", true);
            EngineHost.Frame(0.5f);
            // sqrt(0.981) x 10 up, less gravity 0.981 x 0.5, times dt.
            float rise = (Mathf.Sqrt(0.981f) * 10f - 0.4905f) * 0.5f;
            Assert.Equal(1 + rise, player.transform.position.y, 3);

            Input.SetButton("Jump", false);
            EngineHost.Frame(0.5f);
            Input.SetButton("Jump", true);
            EngineHost.Frame(0.5f);
            Assert.Equal(1 + rise - 2 * 0.24525f, player.transform.position.y, 3);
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
            player.RotateTransformTarget = head;
            player.RigidBodyRotateControlAxis = new Bool3(false, true, false);
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(-85, 90, 0), player.transform.rotation);
            NearRotation(new Vector3(-85, 180, 0), head.rotation);

            // Walking follows the head: its forward (0, sin 85, -cos 85) flattened, at speed 10 for 0.5 s.
            Input.Reset();
            Input.SetAxis("Vertical", 1);
            player.DragForce = 0;
            var before = player.transform.position;
            EngineHost.Frame(0.5f);
            var step = player.transform.position - before;
            Assert.Equal(0f, step.x, 3);
            Assert.Equal(-Mathf.Cos(85 * Mathf.Deg2Rad) * 5f, step.z, 3);

            Input.Reset();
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
            player.AddMoveModeAction(RalneviaCharactorController.NormalWalkMode, () => walkActions++);
            player.AddMoveModeAction("Hover", () => hovers++);
            player.AddMoveModeAction("Hover", () => hovers += 10);
            EngineHost.Frame(0.5f);
            player.OnMoveModeChange += c => { Assert.Same(player, c); changes++; };
            Input.SetAxis("Vertical", 1);

            player.EnterModeMode("Hover");
            var log = TestLog.Capture(() => EngineHost.Frames(2, 0.5f));
            Assert.Equal(1, changes);
            Assert.Equal(22, hovers);
            Assert.Equal(1, walkActions);
            Assert.Equal(0f, player.transform.position.z, 3);
            Assert.DoesNotContain("[Exception]", log);

            Assert.False(player.GetMoveModeAction("Run", out var none));
            Assert.Null(none);

            player.EnterModeMode(RalneviaCharactorController.NormalWalkMode);
            EngineHost.Frame(0.5f);
            Assert.Equal(2, changes);
            Assert.Equal(2, walkActions);
            Assert.Equal(5f, player.transform.position.z, 3);
        }

        [Fact]
        public void PhysicsRunsInTheLoopUpdateStateModeSelects()
        {
            Ground();
            Time.fixedDeltaTime = 0.25f;
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));
            player.DragForce = 0;
            player.UpdateStateMode = UpdateState.Update;
            Input.SetAxis("Vertical", 1);
            EngineHost.Frame(0.5f);
            Assert.Equal(5f, player.transform.position.z, 3);

            // Fixed steps run before Update, so the input of one frame moves in the next frame's
            // first step (10 x 0.25), and the second step has no force left.
            player.UpdateStateMode = UpdateState.FixedUpdate;
            EngineHost.Frame(0.5f);
            Assert.Equal(5f, player.transform.position.z, 3);
            EngineHost.Frame(0.5f);
            Assert.Equal(7.5f, player.transform.position.z, 3);
        }

        [Fact]
        public void GroundIsFoundByARayDownFromTheBody()
        {
            Ground();
            var ledge = Ground(3);
            ledge.transform.position = new Vector3(200, -0.5f, 0);
            var player = Spawn<RalneviaCharactorController>(new Vector3(0, 1, 0));

            Assert.True(player.IsTouchingGround(out bool changed));
            Assert.True(changed);
            Assert.True(player.IsTouchingGround(out changed));
            Assert.False(changed);

            player.transform.position = new Vector3(0, 5, 0);
            Assert.False(player.IsTouchingGround(out changed));
            Assert.True(changed);

            // Layer 3 is outside the ray's mask (layer 0 only).
            player.transform.position = new Vector3(200, 1, 0);
            Assert.False(player.IsTouchingGround(out _));
            player.IKRayLayerMask = 1 << 3;
            Assert.True(player.IsTouchingGround(out _));
        }

        [Fact]
        public void CursorStaysLockedWhileAskedAndUnlocksOnQuit()
        {
            var player = Spawn<RalneviaCharactorController>(Vector3.zero);
            Assert.False(Cursor.visible);
            RalneviaCharactorController.UnlockCursor();
            EngineHost.Frame();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            Application.Quit();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            player.LockMouseCursor = false;
            EngineHost.Frame();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            RalneviaCharactorController.SetLockCursor(true);
            player.gameObject.SetActive(false);
            Application.Quit();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }
    }
}
