// Stand-in for the Unity engine (no Unity here): RectTransform (rect from the parent's rect, anchors, sizeDelta, pivot), Canvas, RenderMode, RectTransformUtility.
namespace UnityEngine
{
    // localPosition holds the pivot's place in the parent; anchoredPosition is read from it relative to the
    // anchor reference point. A parent that is not a RectTransform counts as a zero-size rect at its origin.
    // Changing anchors or pivot keeps anchoredPosition; resizing a parent does not move its children.
    public partial class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);

        protected internal RectTransform() { }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get => m_AnchorMin; set { var p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { var p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; } }
        public Vector2 pivot { get => m_Pivot; set { var p = anchoredPosition; m_Pivot = value; anchoredPosition = p; } }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        Vector2 AnchorReference
        {
            get
            {
                var r = ParentRect;
                return new Vector2(r.x + r.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                                   r.y + r.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get { var a = AnchorReference; return new Vector2(m_LocalPosition.x - a.x, m_LocalPosition.y - a.y); }
            set { var a = AnchorReference; m_LocalPosition = new Vector3(a.x + value.x, a.y + value.y, m_LocalPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var p = anchoredPosition; return new Vector3(p.x, p.y, m_LocalPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); m_LocalPosition = new Vector3(m_LocalPosition.x, m_LocalPosition.y, value.z); }
        }

        // In this transform's own space, with the pivot at the origin.
        public Rect rect
        {
            get
            {
                var r = ParentRect;
                float w = r.width * (m_AnchorMax.x - m_AnchorMin.x) + sizeDelta.x;
                float h = r.height * (m_AnchorMax.y - m_AnchorMin.y) + sizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        // Bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0 }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; }
        public Camera worldCamera { get; }
        public float scaleFactor { get; set; } = 1f;
    }

    // A null camera means an overlay canvas, whose world units are screen pixels.
    public static partial class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 o, d;
            if (cam == null) { o = new Vector3(screenPoint.x, screenPoint.y, 0); d = Vector3.forward; }
            else { var ray = cam.ScreenPointToRay(screenPoint); o = ray.origin; d = ray.direction; }
            var n = rect.rotation * Vector3.forward;
            float den = Vector3.Dot(d, n);
            if (System.MathF.Abs(den) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - o, n) / den;
            if (cam != null && t < 0) return false;
            var p = rect.InverseTransformPoint(o + d * t);
            localPoint = new Vector2(p.x, p.y);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            var p = cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
