/*
 * Six axis directions: front, back, up, down, left and right.
 */
namespace DranoBex.Runtime.Type
{
    public enum Vector3Orientation
    {
        Front,
        Back,
        Up,
        Down,
        Left,
        Right,
    }
}
