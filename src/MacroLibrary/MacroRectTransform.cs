/*
 * Static extension helpers for Unity UI RectTransforms: casting transforms, reading and writing
 * sizeDelta parts, collapsing anchors, deriving sizes and world rectangles, and capturing the
 * screen region under a rect as a texture or encoded bytes. The corner helpers take the four-point
 * array that GetWorldCorners fills, and GetWorldRect chains them. The byte-returning SaveAsImage
 * builds on the texture-returning one and destroys the intermediate texture.
 */
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// UI相关方法的宏
    /// </summary>
    public static class MacroRectTransform
    {
        /// <summary>
        /// The as cast yields null for a plain Transform instead of throwing, so callers must
        /// handle null.
        /// </summary>
        public static RectTransform RectTransform(this Transform self) => self as RectTransform;
        public static RectTransform RectTransform(this Component self) => self.transform.RectTransform();
        public static float DeltaWidth(this RectTransform self) => self.sizeDelta.x;

        public static void DeltaWidth(this RectTransform self, float width)
        {
            // sizeDelta is a Vector2 struct returned by value, so it is copied, changed and
            // assigned back; writing to the property's x directly would not compile.
            var sizeDelta = self.sizeDelta;
            sizeDelta.x = width;
            self.sizeDelta = sizeDelta;
        }
        
        public static float DeltaHeight(this RectTransform self) => self.sizeDelta.y;

        public static void DeltaHeight(this RectTransform self, float height)
        {
            var sizeDelta = self.sizeDelta;
            sizeDelta.y = height;
            self.sizeDelta = sizeDelta;
        }

        public static void DeltaSize(this RectTransform self, float width, float height) =>
            self.sizeDelta = new Vector2(width, height);

        public static float RectWidth(this RectTransform self) => self.rect.width;
        public static float RectHeight(this RectTransform self) => self.rect.height;

        public static void AnchorPoint(this RectTransform self, Vector2 point)
        {
            self.anchorMax = point;
            self.anchorMin = point;
        }

        //返回一个RectTransform的绝对大小(如果anchor min和max不一样的情况下算出计算后的大小)
        public static Vector2 AbsoluteSizeDelta(this RectTransform self)
        {
            // A stretched axis adds parent size times anchor span to sizeDelta; a non-stretched
            // axis has span 0, so the same formula returns its sizeDelta. Example: parent width
            // 800, anchors 0.25 to 0.75, sizeDelta.x -20 gives 800*0.5-20=380. The parent must be
            // a RectTransform, or RectTransform() returns null here.
            if (self.anchorMin.x != self.anchorMax.x || self.anchorMin.y != self.anchorMax.y)
            {
                float parentWidth  = self.parent.RectTransform().rect.width;
                float parentHeight = self.parent.RectTransform().rect.height;                
                return new Vector2(parentWidth * (self.anchorMax.x - self.anchorMin.x) + self.sizeDelta.x,
                    parentHeight * (self.anchorMax.y - self.anchorMin.y) + self.sizeDelta.y);
            }
            else
            {
                return self.sizeDelta;
            }
        }

        public static Vector3 TransformPointLocal2World(this RectTransform self, Vector3 point)
        {
            // Treats point as being in the parent's space, the space of localPosition, and falls
            // back to self's space when there is no parent.
            return self.parent != null ? self.parent.TransformPoint(point) : self.TransformPoint(point);
        }

        public static float SineAngleSimilarity(Vector2 origin, Vector2 position, Vector2 delta)
        {
            var offset = origin - position;
            var offsetLength = offset.magnitude;
            if (offsetLength < float.Epsilon) return 0;
            // Crossing forward with delta gives (-delta.y, delta.x), delta turned 90 degrees, so
            // the result is the signed sine of the angle from delta to offset, scaled by delta's
            // length. Example: delta (1,0), offset (0,2) gives 2/2=1.
            var direct = Vector3.Cross(Vector3.forward, delta);

            return Vector2.Dot(direct, offset) / offset.magnitude;
        }

#region 矩形大小设置相关
        /// <summary>
        /// 获得世界坐标矩形
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static Rect GetWorldRect(this RectTransform self)
        {
            Vector3[] corners = new Vector3[4];
            self.GetWorldCorners(corners);
            // GetWorldCorners starts at bottom-left, so corners[0] is the rect's origin; the
            // Vector3 values lose z when used as Vector2.
            return new Rect(corners[0], GetSize(corners));
        }

        /// <summary>
        /// 找到传入的一个RectTransform角落的点，获得RectTransform的中心位置（世界坐标）
        /// </summary>
        /// <param name="corners"></param>
        /// <returns></returns>
        public static Vector3 GetCenter(Vector3[] corners)
        {
            // Takes x from corners 0 and 3 and y from corners 0 and 1, which matches the centre
            // only for an unrotated rect; z is fixed at 0.
            return new Vector3((corners[0].x + corners[3].x) / 2, (corners[0].y + corners[1].y) / 2, 0);
        }

        /// <summary>
        /// 找到传入的一个RectTransform的角落的点，获得RectTransform计算后的大小（世界坐标的大小，不是分辨率的大小）
        /// </summary>
        /// <param name="corners"></param>
        /// <returns></returns>
        public static Vector3 GetSize(Vector3[] corners)
        {
            //四个坐标的xyz都会写出来，这只是一个有序的值，
            Vector3 leftBottomLocation = new Vector3(Mathf.Min(corners[0].x, corners[1].x, corners[2].x, corners[3].x),
                Mathf.Min(corners[0].y, corners[1].y, corners[2].y, corners[3].y),
                Mathf.Min(corners[0].z, corners[1].z, corners[2].z, corners[3].z));
            // Min and max over all four corners give the axis-aligned bounds, so a rotated rect
            // yields its bounding-box size. Example: x from 10 to 110 gives width 100.
            Vector3 rightTopLocation = new Vector3(Mathf.Max(corners[0].x, corners[1].x, corners[2].x, corners[3].x),
                Mathf.Max(corners[0].y, corners[1].y, corners[2].y, corners[3].y),
                Mathf.Max(corners[0].z, corners[1].z, corners[2].z, corners[3].z));
            //返回矩形大小
            return rightTopLocation - leftBottomLocation;
        }
#endregion

        /// <summary>
        /// 把RectTransform下的内容保存为图片
        /// </summary>
        /// <param name="rectTransform"></param>
        /// <param name="canvas"></param>
        /// <returns></returns>
        public static Texture2D SaveAsImage(this RectTransform rectTransform, Canvas canvas)
        {
            // Overlay canvases must pass a null camera to WorldToScreenPoint.
            var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector2 position = RectTransformUtility.WorldToScreenPoint(cam, rectTransform.position);
            // Local rect units times scaleFactor give screen pixels, truncated. Example: 200 at
            // scale 1.5 gives 300.
            int width = (int)(rectTransform.rect.width * canvas.scaleFactor);
            int height = (int)(rectTransform.rect.height * canvas.scaleFactor);
            // position is the pivot in screen space and rect.xMin is the left edge's offset from
            // it, so x is the left edge. Example: pivot at 500, xMin -100, scale 1.5 gives 350.
            float x = position.x + (rectTransform.rect.xMin * canvas.scaleFactor);
            float y = position.y + (rectTransform.rect.yMin * canvas.scaleFactor);
            Rect rect = new Rect(x, y, width, height);
            var newTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            // ReadPixels copies from whatever render target is active at call time; Apply uploads
            // the pixels.
            newTexture.ReadPixels(rect, 0, 0);
            newTexture.Apply();
            return newTexture;
        }

        /// <summary>
        /// 把RectTransform下的内容保存为图片
        /// </summary>
        /// <param name="rectTransform"></param>
        /// <param name="canvas"></param>
        /// <param name="imageType">支持的类型：png jpg exr</param>
        /// <returns>转换后的图片数据</returns>
        public static byte[] SaveAsImage(this RectTransform rectTransform, Canvas canvas, string imageType)
        {
            var texture = rectTransform.SaveAsImage(canvas);
            // The captured texture is only a step to the bytes, so it is released once encoded.
            try
            {
                // Matching is exact and case-sensitive; other values log and return null, and the
                // finally block still destroys the texture.
                switch (imageType)
                {
                    case "png":
                        return texture.EncodeToPNG();
                    case "jpg":
                        return texture.EncodeToJPG();
                    case "exr":
                        return texture.EncodeToEXR();
                    default:
                        RalneviaLogger.CCError("SaveAsImage ERROR: not support image type:" + imageType, rectTransform);
                        return null;
                }
            }
            finally { Object.Destroy(texture); }
        }
    }
}
