// Stand-in for the Unity engine (no Unity here): a RenderTexture of a given pixel size, for a camera's target.
namespace UnityEngine
{
    public partial class RenderTexture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }
}
