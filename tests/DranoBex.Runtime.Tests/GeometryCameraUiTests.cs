/*
 * Checks the camera and RectTransform helpers: the size a camera renders at, the view rectangle at
 * a given distance and back, and mapping a world point through a camera onto a UI rect. They also
 * cover rect sizes worked out from anchors and the parent, world rects and corners, and capturing
 * a rect into a texture. MakeCamera gives a 90-degree camera rendering into an 800 by 400 texture,
 * so the numbers are easy to work by hand. MakeRect makes a bare RectTransform, optionally under a
 * parent.
 */
using System;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class GeometryCameraUiTests
    {
        static Camera MakeCamera(string name, Vector3 position)
        {
            var cam = new GameObject(name).AddComponent<Camera>();
            cam.transform.position = position;
            cam.fieldOfView = 90;
            // The render texture sets the render size to 800 by 400, an aspect of 2.
            cam.targetTexture = new RenderTexture(800, 400, 24);
            return cam;
        }

        static RectTransform MakeRect(string name, Transform parent = null)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            if (parent != null) rt.SetParent(parent, false);
            return rt;
        }

        [Fact]
        public void CameraSizesTheViewAtADistanceAndMapsAWorldPointIntoAUiRect()
        {
            EngineHost.Boot();
            var cam = MakeCamera("View", Vector3.zero);
            Assert.Equal(new Vector2Int(800, 400), cam.CameraRendererSize());
            // Without a render texture, and with no editor game view, the camera renders the screen.
            var plain = new GameObject("Plain").AddComponent<Camera>();
            Assert.Equal(new Vector2Int(Screen.width, Screen.height), plain.CameraRendererSize());
            // 90 degrees: height 2 tan 45 * 10 = 20, width 20 * 800 / 400 = 40.
            GeometryAssert.Near(new Vector3(40, 20, 0), cam.PerpendicularLineOfSightRectangle(10));

            // Going back, a width of 40 across an 800 by 400 view at 90 degrees lies at distance
            // 10, matching the rectangle above.
            Assert.Equal(10f, MacroCamera.RectangleOnSightLength(90, new Vector2(800, 400), new Vector2(40, 0)), 3);

            // (1, 0.5, 2) lies on the ray to the plane z = 10 at (5, 2.5); the rect there is scaled 2.
            var ui = MakeRect("Panel");
            ui.position = new Vector3(0, 0, 10);
            ui.localScale = new Vector3(2, 2, 1);
            // With no UI camera the world camera's ray is used: (5, 2.5) on the plane divided by
            // the rect's scale of 2 gives (2.5, 1.25).
            GeometryAssert.Near(new Vector3(2.5f, 1.25f, 0), MacroCamera.WorldToScreenUIRectPoint(new Vector3(1, 0.5f, 2), cam, null, ui));
            // A UI camera 100 to the right sees the same screen point at (105, 2.5) on that plane.
            var uiCam = MakeCamera("Ui", new Vector3(100, 0, 0));
            // Halved by the rect's scale, (105, 2.5) becomes (52.5, 1.25).
            GeometryAssert.Near(new Vector3(52.5f, 1.25f, 0), MacroCamera.WorldToScreenUIRectPoint(new Vector3(1, 0.5f, 2), cam, uiCam, ui));
            // A missing world camera throws a plain Exception.
            Assert.Throws<Exception>(() => MacroCamera.WorldToScreenUIRectPoint(Vector3.one, null, uiCam, ui));
        }

        [Fact]
        public void RectSizesFollowAnchorsAndTheParent()
        {
            EngineHost.Boot();
            var canvas = MakeRect("Canvas");
            canvas.DeltaSize(400, 200);
            var panel = MakeRect("Panel", canvas);
            panel.anchorMin = new Vector2(0.25f, 0.5f);
            panel.anchorMax = new Vector2(0.75f, 0.5f);
            // Anchors half the canvas width apart stretch the panel to 200 wide, so -20 leaves
            // 180; with equal y anchors the height is just the given 50.
            panel.DeltaWidth(-20);
            panel.DeltaHeight(50);
            GeometryAssert.Near(new Vector3(180, 50, 0), panel.AbsoluteSizeDelta());
            Assert.Equal(180f, panel.RectWidth(), 4);
            Assert.Equal(50f, panel.RectHeight(), 4);

            // AnchorPoint puts both anchors on the same point.
            panel.AnchorPoint(new Vector2(0, 1));
            Assert.Equal(new Vector2(0, 1), panel.anchorMin);
            Assert.Equal(new Vector2(0, 1), panel.anchorMax);

            var loose = MakeRect("Loose");
            loose.SetParent(new GameObject("Plain").transform, false);
            loose.anchorMax = new Vector2(1, 1);
            Assert.Throws<NullReferenceException>(() => loose.AbsoluteSizeDelta());
        }

        [Fact]
        public void WorldRectCentreAndPointsComeFromTheCorners()
        {
            EngineHost.Boot();
            var canvas = MakeRect("Canvas");
            canvas.DeltaSize(400, 200);
            canvas.position = new Vector3(100, 50, 0);
            var r = canvas.GetWorldRect();
            // x and y are the lower-left corner: the position (100, 50) less half of 400 by 200.
            Assert.Equal(new[] { -100f, -50f, 400f, 200f }, new[] { r.x, r.y, r.width, r.height });
            var corners = new Vector3[4];
            canvas.GetWorldCorners(corners);
            GeometryAssert.Near(new Vector3(100, 50, 0), MacroRectTransform.GetCenter(corners));
            GeometryAssert.Near(new Vector3(400, 200, 0), MacroRectTransform.GetSize(corners));

            // Turned a quarter about z, the world rect is 200 wide and 400 tall.
            canvas.rotation = Quaternion.Euler(0, 0, 90);
            var turned = canvas.GetWorldRect();
            Assert.Equal(200f, turned.width, 3);
            Assert.Equal(400f, turned.height, 3);

            canvas.rotation = Quaternion.identity;
            canvas.localScale = new Vector3(2, 2, 1);
            var panel = MakeRect("Panel", canvas);
            panel.localPosition = new Vector3(30, 0, 0);
            // Both calls give (100, 50) plus 2 * (10, 5) = (120, 60), the same for the panel as
            // for the canvas it sits in.
            GeometryAssert.Near(new Vector3(120, 60, 0), panel.TransformPointLocal2World(new Vector3(10, 5, 0)));
            GeometryAssert.Near(new Vector3(120, 60, 0), canvas.TransformPointLocal2World(new Vector3(10, 5, 0)));
        }

        [Fact]
        public void SineAngleSimilarityIsTheSignedSineScaledByTheDelta()
        {
            // Going by the name, the sine between the two points' direction and the delta is -1,
            // scaled by the delta's length 2 to give -2; equal points have no direction and give
            // 0.
            Assert.Equal(-2f, MacroRectTransform.SineAngleSimilarity(new Vector2(0, 0), new Vector2(-1, 0), new Vector2(0, 2)), 5);
            Assert.Equal(0f, MacroRectTransform.SineAngleSimilarity(new Vector2(1, 1), new Vector2(1, 1), new Vector2(2, 0)), 5);
        }

        [Fact]
        public void SaveAsImageReadsTheScaledRectAndRefusesAnUnknownType()
        {
            EngineHost.Boot();
            var canvasRect = MakeRect("Canvas");
            var canvas = canvasRect.gameObject.AddComponent<Canvas>();
            canvas.scaleFactor = 1.5f;
            var panel = MakeRect("Panel", canvasRect);
            panel.DeltaSize(41, 21);

            // The 41 by 21 panel is read at scale 1.5, so 61.5 and 31.5 come out as 61 and 31.
            var texture = panel.SaveAsImage(canvas);
            Assert.Equal(61, texture.width);
            Assert.Equal(31, texture.height);

            // An unsupported type name logs an error and returns null; the match is
            // case-sensitive, since lowercase png is accepted below.
            Assert.Contains("SaveAsImage ERROR: not support image type:PNG", TestLog.Capture(() => Assert.Null(panel.SaveAsImage(canvas, "PNG"))));

            // Encoding releases the texture it captured into.
            var live = (System.Collections.Generic.List<UnityEngine.Object>)typeof(UnityEngine.Object).GetField("s_Live", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            int Textures() => live.FindAll(o => o is Texture2D && o != null).Count;
            EngineHost.Frame();
            int before = Textures();
            Assert.NotEmpty(panel.SaveAsImage(canvas, "png"));
            // After a frame the count is back where it was, so the texture captured for encoding
            // was released.
            EngineHost.Frame();
            Assert.Equal(before, Textures());
        }
    }
}
