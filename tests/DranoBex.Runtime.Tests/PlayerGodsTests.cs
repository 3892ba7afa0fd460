using DranoBex.Runtime.PlayerController;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    // A camera body 10 up, pitched 45 degrees down: the screen centre's ray meets the floor
    // (top y = 0) at (0, 0, 10), 14.142 away.
    public class PlayerGodsTests : PlayerScene
    {
        readonly RalneviaGodsPlayerController god;

        public PlayerGodsTests()
        {
            var floor = new GameObject("Floor");
            floor.transform.position = new Vector3(0, -0.5f, 0);
            floor.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
            var body = new GameObject("God");
            body.transform.position = new Vector3(0, 10, 0);
            body.transform.rotation = Quaternion.Euler(45, 0, 0);
            new GameObject("Camera", typeof(Camera)).transform.SetParent(body.transform, false);
            god = body.AddComponent<RalneviaGodsPlayerController>();
            Input.mousePosition = new Vector3(960, 540, 0);
        }

        Vector3 Position => god.transform.position;

        [Fact]
        public void DragPansAlongTheGroundAtTheScaleFixedOnPress()
        {
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Input.SetMouseButton(0, true);
            Input.SetAxis("Mouse Y", 1);

            // Reversed drag (0, 0, -1) times the press distance 14.142, for 0.5 s.
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10, -7.0711f), Position);
            // The hit is now nearer, but the scale stays the one taken on the press.
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10, -14.1421f), Position);

            Input.SetMouseButton(0, false);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10, -14.1421f), Position);
        }

        [Fact]
        public void ScrollZoomsTowardTheCursorWithinItsLimits()
        {
            Input.SetAxis("Mouse ScrollWheel", 0.1f);
            // 0.1 x rate 10 x the way to the hit (0, -10, 10), for 0.5 s.
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 5, 5), Position);

            // The step is held to the farthest distance, 4, and keeps it in a short frame of 0.05 s.
            god.transform.position = new Vector3(0, 10, 0);
            god.cursorDistMinMax = new Vector2(0.5f, 4);
            EngineHost.Frame(0.05f);
            Near(new Vector3(0, 10 - 0.14142f, 0.14142f), Position);

            // A step of 14.142, shorter than MinFlySpeed (150), uses MinFlySpeed instead.
            god.transform.position = new Vector3(0, 10, 0);
            god.cursorDistMinMax = new Vector2(0.5f, float.MaxValue);
            god.MinFlySpeed = 150;
            Input.SetAxis("Mouse ScrollWheel", -0.1f);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10 + 53.033f, -53.033f), Position, 0.01f);
        }

        [Fact]
        public void CursorOffTheWindowAimsThroughTheScreenCentre()
        {
            Input.mousePosition = new Vector3(-40, 3000, 0);
            Input.SetAxis("Mouse ScrollWheel", 0.1f);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 5, 5), Position);
        }

        [Fact]
        public void MiddleButtonOrbitsThePressedPointWithinThePitchClamp()
        {
            god.cursorDistRotateRatio = new Vector3(-2, 20, 180);
            Input.SetMouseButton(2, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10, 0), Position);

            // The cursor moved right: yaw 1 x 180 x 0.5 = 90 around (0, 0, 10), same distance.
            Input.mousePosition = new Vector3(1060, 540, 0);
            Input.SetAxis("Mouse X", 1);
            EngineHost.Frame(0.5f);
            Near(new Vector3(-10, 10, 10), Position);
            NearRotation(new Vector3(45, 90, 0), god.transform.rotation);

            // Back on the pressed point (no turn around it): pitch 45 + (-100 x -2 x 0.5) = 145 is held at 85.
            Input.mousePosition = new Vector3(960, 540, 0);
            Input.SetAxis("Mouse X", 0);
            Input.SetAxis("Mouse Y", -100);
            EngineHost.Frame(0.5f);
            float r = 14.1421f;
            Near(new Vector3(-r * Mathf.Cos(85 * Mathf.Deg2Rad), r * Mathf.Sin(85 * Mathf.Deg2Rad), 10), Position, 0.01f);
            NearRotation(new Vector3(85, 90, 0), god.transform.rotation);

            // Released: no orbit, and without the right button the mouse turns nothing.
            Input.SetMouseButton(2, false);
            var held = Position;
            EngineHost.Frame(0.5f);
            Near(held, Position);
            NearRotation(new Vector3(85, 90, 0), god.transform.rotation);
        }

        [Fact]
        public void OrbitingWithAnOffsetCameraKeepsTheBodyAtTheOffset()
        {
            // The same camera, on a head 2 above an unturned body.
            god.transform.rotation = Quaternion.identity;
            god.transform.position = new Vector3(0, 8, 0);
            var head = new GameObject("Head", typeof(Camera)).transform;
            head.SetParent(god.transform, false);
            head.localPosition = new Vector3(0, 2, 0);
            head.rotation = Quaternion.Euler(45, 0, 0);
            god.RotateTransformTarget = head;
            god.cursorDistRotateRatio = new Vector3(-2, 20, 180);
            Input.SetMouseButton(2, true);
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 8, 0), Position);

            Input.mousePosition = new Vector3(1060, 540, 0);
            Input.SetAxis("Mouse X", 1);
            EngineHost.Frame(0.5f);
            Near(new Vector3(-10, 10, 10), head.position);
            Near(new Vector3(-10, 8, 10), Position);
        }

        [Fact]
        public void RightButtonTurnsAndSpaceRises()
        {
            Input.SetAxis("Mouse X", 0.9f);
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(45, 0, 0), god.transform.rotation);
            Input.SetMouseButton(1, true);
            EngineHost.Frame(0.5f);
            NearRotation(new Vector3(45, 90, 0), god.transform.rotation);

            Input.Reset();
            Input.mousePosition = new Vector3(960, 540, 0);
            Input.SetKey(KeyCode.Space, true);
            // 0.981 x speed 10 up, for 0.5 s.
            EngineHost.Frame(0.5f);
            Near(new Vector3(0, 10 + 4.905f, 0), Position);
        }
    }
}
