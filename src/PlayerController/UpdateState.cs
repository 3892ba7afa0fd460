/*
 * Chooses which of three update phases the code runs in.
 */
namespace DranoBex.Runtime.PlayerController
{
    public enum UpdateState
    {
        Update,
        LaterUpdate,
        FixedUpdate,
    }
}
