/*
 * Drives the character movement controller with its ScriptableObject movement modes: a walking
 * mode and a top-down Gods mode. Assigning Movement switches the private enable flag of the old
 * and the new mode. A null mode logs an error each frame and leaves the body still. Other tests
 * choose the loops that run input and physics, check the time-scale switch, the assignment in the
 * editor out of play and the inspector camera, and check walking's fall clamp and the Gods zoom,
 * drag, orbit and vertical flight over a floor.
 */
using System.Reflection;
using DranoBex.Runtime.PlayerController;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class PlayerMovementModeTests : PlayerScene
    {
        /// <summary>
        /// Reads the private flag that the controller sets and clears as modes are assigned.
        /// </summary>
        static bool Running(MovementMode mode) =>
            (bool)typeof(MovementMode).GetField("enable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mode);

        /// <summary>
        /// Modes are ScriptableObjects, so they are made with CreateInstance rather than new.
        /// </summary>
        static T Mode<T>() where T : ScriptableObject => (T)ScriptableObject.CreateInstance(typeof(T));

        static RalneviaCharactorMovementController Spawn(Vector3 at, Quaternion rotation)
        {
            var body = new GameObject("Body");
            body.transform.position = at;
            body.transform.rotation = rotation;
            // Gives the controller a camera below the body.
            new GameObject("Head", typeof(Camera)).transform.SetParent(body.transform, false);
            return body.AddComponent<RalneviaCharactorMovementController>();
        }

        [Fact]
        public void ModesMoveTheBodyAndAreSwitchedOnAndOff()
        {
            Ground();
            var controller = Spawn(new Vector3(0, 1, 0), Quaternion.identity);
            var walk = Mode<NormalMoveMode>();
            var gods = Mode<GodsMoveMode>();
            // A freshly created mode already counts as running.
            Assert.True(Running(walk) && Running(gods));

            controller.Movement = walk;
            Input.SetAxis("Vertical", 1);
            EngineHost.Frame(0.5f);
            // Half a second of forward input moves the body 2.5 along z.
            Near(new Vector3(0, 1, 2.5f), controller.transform.position);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            controller.Movement = gods;
            Assert.False(Running(walk));
            Assert.Same(gods, controller.Movement);
            controller.Movement = null;
            Assert.False(Running(gods));
            // The missing-mode error is logged while no mode is set, and the body stays at its
            // earlier 2.5.
            Assert.Contains("[Error] 不存在一个有效的移动组件", TestLog.Capture(() => EngineHost.Frame(0.5f)));
            Near(new Vector3(0, 1, 2.5f), controller.transform.position);

            controller.Movement = gods;
            Assert.True(Running(gods));
        }

        [Fact]
        public void InputAndPhysicsRunInTheLoopsTheModeSelects()
        {
            Ground();
            Time.fixedDeltaTime = 0.25f;
            var controller = Spawn(new Vector3(0, 1, 0), Quaternion.identity);
            var walk = Mode<NormalMoveMode>();
            walk.DragForce = 0;
            walk.PhysicUpdate = UpdateState.FixedUpdate;
            controller.Movement = walk;
            Input.SetAxis("Vertical", 1);

            // Fixed steps come before Update: the frame's input acts in the next frame's first
            // step only (velocity 10 x 0.25), which carries through the second.
            EngineHost.Frame(0.5f);
            // The first frame's fixed steps run before any input has been read, so z is still 0.
            Assert.Equal(0f, controller.transform.position.z, 3);
            EngineHost.Frame(0.5f);
            // 2.5 x 0.25 for each of two steps gives 1.25.
            Assert.Equal(1.25f, controller.transform.position.z, 3);

            // Input in each step: velocity 5, then 7.5.
            walk.InputUpdate = UpdateState.FixedUpdate;
            EngineHost.Frame(0.5f);
            // 1.25 + 5 x 0.25 + 7.5 x 0.25 = 4.375.
            Assert.Equal(4.375f, controller.transform.position.z, 3);

            // Update and LateUpdate with time stopped: the unscaled step (velocity 12.5) moves unless IgnoreTimeScale is off.
            walk.InputUpdate = UpdateState.Update;
            walk.PhysicUpdate = UpdateState.LaterUpdate;
            // The time scale is put back in the finally block so that later tests run at normal
            // speed.
            Time.timeScale = 0;
            try
            {
                EngineHost.Frame(0.5f);
                // Velocity 7.5 + 10 x 0.5 = 12.5 over the unscaled 0.5 s adds 6.25, giving 10.625.
                Assert.Equal(10.625f, controller.transform.position.z, 3);
                controller.IgnoreTimeScale = false;
                EngineHost.Frame(0.5f);
                Assert.Equal(10.625f, controller.transform.position.z, 3);
            }
            finally { Time.timeScale = 1; }
        }

        [Fact]
        public void TheEditorOutOfPlayOnlyAssignsTheModeAndTakesNone()
        {
            var controller = Spawn(Vector3.zero, Quaternion.identity);
            var walk = Mode<NormalMoveMode>();
            var gods = Mode<GodsMoveMode>();
            EngineHost.RunAsEditor = true;
            try
            {
                // Playing in the editor switches modes as a player does.
                controller.Movement = walk;
                controller.Movement = null;
                Assert.False(Running(walk));

                // After Application.Quit the editor host is out of play. The setter then only
                // stores the value, so Movement reads null while gods, never switched off, stays
                // running.
                Application.Quit();
                controller.Movement = gods;
                controller.Movement = null;
                Assert.Null(controller.Movement);
                Assert.True(Running(gods));
            }
            finally { EngineHost.RunAsEditor = false; }
        }

        [Fact]
        public void KeepsTheCameraSetInTheInspector()
        {
            var eye = new GameObject("Eye", typeof(Camera)).GetComponent<Camera>();
            var body = new GameObject("Body");
            body.SetActive(false);
            var controller = body.AddComponent<RalneviaCharactorMovementController>();
            controller.characterCamera = eye;
            body.SetActive(true);
            // An inspector-set camera is kept instead of being replaced, and its transform becomes
            // the one that turns.
            Assert.Same(eye, controller.characterCamera);
            Assert.Same(eye.transform, controller.rotateTransform);
        }

        [Fact]
        public void WalkModeClampsTheFallButKeepsTheStride()
        {
            var controller = Spawn(new Vector3(0, 50, 0), Quaternion.identity);
            var walk = Mode<NormalMoveMode>();
            ((MovementMode)walk).GravityDir = new Vector3(0, -10, 0);
            walk.LimitFallSpeed = 2;
            walk.DragForce = 0;
            controller.Movement = walk;
            Input.SetAxis("Vertical", 1);

            // Gravity x dt is 5 down, clamped to 2; velocity (0, -1, 5).
            EngineHost.Frame(0.5f);
            // The clamp leaves the stride alone: 5 x 0.5 = 2.5 along z, while the fall moves only
            // 0.5.
            Near(new Vector3(0, 49.5f, 2.5f), controller.transform.position);
        }

        // The Gods mode from a body 10 up pitched 45 down over a floor: the screen centre hits (0, 0, 10).
        RalneviaCharactorMovementController GodsOverFloor(GodsMoveMode gods)
        {
            var floor = new GameObject("Floor");
            floor.transform.position = new Vector3(0, -0.5f, 0);
            floor.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
            var controller = Spawn(new Vector3(0, 10, 0), Quaternion.Euler(45, 0, 0));
            controller.Movement = gods;
            // The cursor at the screen's middle aims through the centre.
            Input.mousePosition = new Vector3(960, 540, 0);
            return controller;
        }

        [Fact]
        public void GodsModeZoomsAndDragsTowardTheHit()
        {
            var controller = GodsOverFloor(Mode<GodsMoveMode>());
            // 0.1 x rate 50 x (0, -10, 10) / 10, for 0.1 s: a step longer than MinFlySpeed keeps its scale.
            Input.SetAxis("Mouse ScrollWheel", 0.1f);
            EngineHost.Frame(0.1f);
            // The zoom velocity (0, -5, 5) over 0.1 s moves the body to (0, 9.5, 0.5).
            Near(new Vector3(0, 9.5f, 0.5f), controller.transform.position);

            // Reversed drag (0, 0, -1) x 14.142 / 0.6, for 0.5 s.
            controller.transform.position = new Vector3(0, 10, 0);
            Input.SetAxis("Mouse ScrollWheel", 0);
            Input.SetMouseButton(0, true);
            Input.SetAxis("Mouse Y", 1);
            EngineHost.Frame(0.5f);
            // 14.142 / 0.6 is about 23.57 a second, which is 11.785 over 0.5 s, backward along z.
            Near(new Vector3(0, 10, -11.785f), controller.transform.position);
        }

        [Fact]
        public void GodsModeOrbitsThePressedPoint()
        {
            var gods = Mode<GodsMoveMode>();
            gods.cursorDistRotateRatio = new Vector3(-2, 20, 180);
            var controller = GodsOverFloor(gods);
            Input.SetMouseButton(2, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10, 0), controller.transform.position);

            Input.mousePosition = new Vector3(1060, 540, 0);
            Input.SetAxis("Mouse X", 1);
            EngineHost.Frame(0.5f);
            // Yaw 1 x 180 x 0.5 = 90 degrees around (0, 0, 10) carries the body from (0, 10, 0) to
            // (-10, 10, 10) at the same distance.
            Near(new Vector3(-10, 10, 10), controller.transform.position);
            NearRotation(new Vector3(45, 90, 0), controller.transform.rotation);
        }

        [Fact]
        public void GodsModeSpaceRisesAndControlSinks()
        {
            var controller = GodsOverFloor(Mode<GodsMoveMode>());
            // Gravity 9.81 x speed 10 for 0.5 s up; with Control, 9.81 x crouch speed 6 down.
            Input.SetKey(KeyCode.Space, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10 + 49.05f, 0), controller.transform.position, 0.01f);

            Input.SetKey(KeyCode.Space, false);
            Input.SetKey(KeyCode.LeftControl, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10 + 49.05f - 29.43f, 0), controller.transform.position, 0.01f);

            Input.SetKey(KeyCode.Space, true);
            EngineHost.Frame(0.5f);
            // With both keys held the body stays where it was.
            Near(new Vector3(0, 10 + 49.05f - 29.43f, 0), controller.transform.position, 0.01f);
        }
    }
}
