// Stand-in for the Unity engine (no Unity here): Camera (rays and screen points from its transform and perspective maths), RenderTexture, Screen.
namespace UnityEngine
{
    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // Looks along its transform's +Z; screen pixels run from (0,0) at the bottom left to (pixelWidth, pixelHeight).
    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // Half the view's height and width at one unit in front.
        Vector2 HalfExtent()
        {
            float h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector2(h * aspect, h);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var t = transform;
            var e = HalfExtent();
            float nx = pos.x / pixelWidth * 2f - 1f, ny = pos.y / pixelHeight * 2f - 1f;
            var local = new Vector3(nx * e.x, ny * e.y, 1f);
            return new Ray(t.position + t.rotation * (local * nearClipPlane), t.rotation * local);
        }

        // x and y in pixels, z the distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            var e = HalfExtent();
            float nx = local.x / (local.z * e.x), ny = local.y / (local.z * e.y);
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }
    }
}
