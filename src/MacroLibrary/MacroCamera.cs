using System.Reflection;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    public static class MacroCamera
    {
        private static int m_SizeFrame = -1;
        private static Vector2 m_GameSize = new Vector2(1920f, 1080f);
        private static MethodInfo s_GetSizeOfMainGameView;

        /// <summary>
        /// 获取游戏预览窗的实际尺寸
        /// </summary>
        public static Vector2 screenSize
        {
            get
            {
                int frameCount = Time.frameCount;
                // The size is cached once per frame while playing; in edit mode Time.frameCount
                // may not advance, so it is re-read on every call.
                if (m_SizeFrame != frameCount || !Application.isPlaying)
                {
                    m_SizeFrame = frameCount;
                    if (s_GetSizeOfMainGameView == null)
                    {
                        // The editor's GameView type is looked up by name through reflection and
                        // the method handle is cached after the first lookup. A built player has
                        // no editor types, so there the size is the screen's.
                        var gameViewType = System.Type.GetType("UnityEditor.GameView,UnityEditor");
                        s_GetSizeOfMainGameView = gameViewType?.GetMethod("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
                    }
                    m_GameSize = s_GetSizeOfMainGameView != null ? (Vector2)s_GetSizeOfMainGameView.Invoke(null, null) : new Vector2(Screen.width, Screen.height);
                }
                return m_GameSize;
            }
        }

        /// <summary>
        /// 获取游戏预览屏幕宽度比例（高除以宽）
        /// </summary>
        public static float aspectRatio => screenSize.y / screenSize.x;
        /// <summary>
        /// 获取摄像机渲染目标的像素尺寸
        /// </summary>
        /// <returns>如果没有指定渲染目标，则返回的是游戏预览窗口的像素尺寸</returns>
        public static Vector2Int CameraRendererSize(this Camera camera)
        {
            var renderTarget = camera.targetTexture;
            if (renderTarget != null)
                return new Vector2Int(renderTarget.width, renderTarget.height);
            else
            {
                // Falls back to the game view size, which comes from the editor GameView type
                // (the screen size in a built player), when no render texture is assigned.
                var screenSize = MacroCamera.screenSize;
                return new Vector2Int((int)screenSize.x, (int)screenSize.y);
            }
        }
        public static Vector2 PerpendicularLineOfSightRectangle(this Camera camera, float length)
        {
            float fov = camera.fieldOfView;
            var screenSize = camera.CameraRendererSize();
            return PerpendicularLineOfSightRectangle(fov, screenSize, length);
        }
        /// <summary>
        /// 根据视场角和距离计算该距离处垂直于视线的平面尺寸
        /// </summary>
        /// <param name="fov">观察角度</param>
        /// <param name="screenSize">屏幕像素尺寸</param>
        /// <param name="length">距离</param>
        /// <returns>平面尺寸</returns>
        public static Vector2 PerpendicularLineOfSightRectangle(float fov, Vector2 screenSize, float length)
        {
            // The fov is the vertical angle: height = 2 * tan(fov/2) * length. At 60 degrees and
            // length 10 this gives about 11.55.
            float height = Mathf.Tan((fov * Mathf.Deg2Rad * 0.5f)) * length * 2f;
            // Width follows from the pixel aspect, so 1920x1080 turns a height of 11.55 into about
            // 20.53.
            float x = height * screenSize.x / screenSize.y;
            float y = height;
            return new Vector2(x, y);
        }
        /// <summary>
        /// 根据视场角和面板尺寸计算摄像机创造该面板的最小距离
        /// </summary>
        /// <param name="fov">视场角</param>
        /// <param name="screenSize">屏幕像素尺寸</param>
        /// <param name="rectSize">像素面板尺寸</param>
        /// <returns>产出该面板的最小距离</returns>
        public static float RectangleOnSightLength(float fov, Vector2 screenSize, Vector2 rectSize)
        {
            //视场角所形成的垂直平面宽高
            float height = rectSize.x * screenSize.y / screenSize.x;
            //1/2h/tan(fov*0.5)
            return height * 0.5f / Mathf.Tan((fov * Mathf.Deg2Rad * 0.5f));
        }
        public static Vector3 WorldToScreenUIRectPoint(Vector3 worldPosition, Camera viewCamera, Camera uiCamera, RectTransform targetParentUIRect)
        {
            if (viewCamera == null) throw new System.Exception("将世界坐标点转为屏幕空间需要至少指定场景摄像机");
            // The z component holds the depth in front of viewCamera, and only x and y are passed
            // on.
            Vector3 buttonScreenPos = viewCamera.WorldToScreenPoint(worldPosition);
            // A null UI camera falls back to the scene camera.
            if (uiCamera == null) uiCamera = viewCamera;
            Vector2 buttonUILocalPoint;
            // The return value of this call is ignored, so a point that misses the plane still
            // yields whatever local point was written.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(targetParentUIRect, buttonScreenPos, uiCamera, out buttonUILocalPoint);
            return buttonUILocalPoint;
        }
    }
}
