// Stand-in for the Unity engine (no Unity here): the host's choice to run the world as the editor instead of a player.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Application.isEditor follows this; a test that sets it sets it back.
        public static bool RunAsEditor { get => Application.isEditor; set => Application.isEditor = value; }
    }
}
