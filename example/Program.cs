// The host's part: boots the runtime as the Unity player would, with one scene, and runs a few frames.
using System;
using DranoBex.Runtime.Type;
using UnityEngine;

namespace DranoBex.Example
{
    /// <summary>A scene singleton; SingleMonoBase implements IGuidance, so PlayMode guides it on each scene load.</summary>
    public class GameManager : SingleMonoBase<GameManager>
    {
        public int guidedCount;
        protected override void OnGuidance() => Console.WriteLine($"Guidance called on {name} ({++guidedCount})");
    }

    public static class Program
    {
        public static void Main()
        {
            EngineHost.Boot(() => new GameObject("GameManager").AddComponent<GameManager>());
            EngineHost.Frames(3);
            Console.WriteLine($"PlayMode.guidances holds {DranoBex.PlayMode.guidances.Count} component(s); frames run: {Time.frameCount}");
        }
    }
}
