/*
 * Four planar directions, with up paired with front and down with back.
 */
namespace DranoBex.Runtime.Type
{
    public enum Vector2Orientation
    {
        UpFront,
        DownBack,
        Left,
        Right,
    }
}
