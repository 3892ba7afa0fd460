// Stand-in for the Unity engine (no Unity here): Time, Application, and EngineHost, the host's entry that boots and advances frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static bool s_InFixed;
        static float s_DeltaTime, s_FixedDeltaTime = 0.02f;
        public static float deltaTime => s_InFixed ? s_FixedDeltaTime * timeScale : s_DeltaTime;
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value; }
        public static float fixedUnscaledDeltaTime => s_FixedDeltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This follows the simulated unscaledTime, which only Frame advances, rather than a wall
        /// clock as in Unity, so WaitForSecondsRealtime waits on simulated time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; internal set; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            s_DeltaTime = dt * timeScale;
            time += s_DeltaTime;
            unscaledTime += dt;
            frameCount++;
        }
        internal static void Reset() { time = fixedTime = unscaledTime = s_DeltaTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; s_FixedDeltaTime = 0.02f; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static partial class Application
    {
        static string Dir(params string[] parts) { var d = Path.Combine(new[] { AppContext.BaseDirectory }.Concat(parts).ToArray()); Directory.CreateDirectory(d); return d; }
        public static bool isEditor { get; internal set; }
        public static bool isPlaying { get; internal set; }
        /// <summary>
        /// This is always a player platform chosen from the host OS, even when isEditor is set;
        /// Unity reports the editor platforms in the editor.
        /// </summary>
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// This is the host's base directory, not Unity's per-player data folder or, in the editor,
        /// the project's Assets folder.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// This folder is created on read under the base directory; Unity uses a per-user location
        /// outside the install folder.
        /// </summary>
        public static string persistentDataPath => Dir("PersistentData");
        public static string temporaryCachePath => Dir("TemporaryCache");
        public static event Action quitting;
        /// <summary>
        /// This raises quitting and clears isPlaying at once, even when isEditor is set; Unity
        /// ignores Quit in the editor.
        /// </summary>
        public static void Quit() { quitting?.Invoke(); isPlaying = false; }
    }

    /// <summary>
    /// The host's part: what Unity does when it starts a player and runs its frames. Boot runs the
    /// [RuntimeInitializeOnLoadMethod] hooks of the loaded assemblies in Unity's order around the first
    /// scene load; Frame runs one frame of the player loop.
    /// </summary>
    public static partial class EngineHost
    {
        /// <summary>Application.isEditor follows this; a test that sets it sets it back.</summary>
        public static bool RunAsEditor { get => Application.isEditor; set => Application.isEditor = value; }

        static float s_FixedAccumulator;

        public static Scene Boot(Action populateScene = null, string sceneName = "SampleScene")
        {
            SceneManager.ResetAll();
            foreach (var o in Object.AllLive.OfType<ScriptableObject>()) o.DestroyNow();
            Object.s_PendingDestroy.Clear();
            Time.Reset();
            s_FixedAccumulator = 0;
            Application.isPlaying = true;
            var hooks = FindHooks(Assembly.GetCallingAssembly());
            void Run(RuntimeInitializeLoadType stage) { foreach (var m in hooks.Where(h => h.stage == stage)) m.method.Invoke(null, null); }
            Run(RuntimeInitializeLoadType.SubsystemRegistration);
            Run(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            Run(RuntimeInitializeLoadType.BeforeSplashScreen);
            Run(RuntimeInitializeLoadType.BeforeSceneLoad);
            var scene = SceneManager.Load(sceneName, populateScene, LoadSceneMode.Single);
            Run(RuntimeInitializeLoadType.AfterSceneLoad);
            return scene;
        }

        /// <summary>Replaces the loaded scenes with a new one, as SceneManager.LoadScene does.</summary>
        public static Scene LoadScene(string sceneName, Action populateScene = null, LoadSceneMode mode = LoadSceneMode.Single)
            => SceneManager.Load(sceneName, populateScene, mode);

        static List<(RuntimeInitializeLoadType stage, MethodInfo method)> FindHooks(Assembly caller)
        {
            var assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var root in new[] { caller, Assembly.GetEntryAssembly() }.Where(a => a != null))
                foreach (var name in root.GetReferencedAssemblies())
                    try { assemblies.Add(Assembly.Load(name)); } catch (Exception) { }
            var engine = typeof(Object).Assembly;
            var result = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var a in assemblies.Where(a => a == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name)).OrderBy(a => a.FullName))
            {
                System.Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethod>() is RuntimeInitializeOnLoadMethod attr && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            result.Add((attr.loadType, m));
            }
            return result;
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            MonoBehaviour[] all;
            lock (MonoBehaviour.s_Behaviours) all = MonoBehaviour.s_Behaviours.ToArray();
            return all.Where(b => !b.m_Destroyed && b.gameObject != null && b.m_Awoken && b.isActiveAndEnabled);
        }
        static void Each(string message, IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (var b in behaviours.ToList()) if (!b.m_Destroyed && b.isActiveAndEnabled) Messages.Send(b, message);
        }

        /// <summary>One frame of the player loop: Start, FixedUpdate steps, Update, coroutines, LateUpdate, then deferred destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            foreach (var b in Live().Where(b => !b.m_Started).ToList()) { b.m_Started = true; Messages.Send(b, "Start"); }
            s_FixedAccumulator += Time.deltaTime;
            Time.s_InFixed = true;
            try
            {
                float step = Time.fixedDeltaTime * Time.timeScale;
                // There is no cap on fixed steps per frame, so a long deltaTime runs as many
                // FixedUpdate rounds as fit; Unity limits these through Time.maximumDeltaTime,
                // which this stub lacks.
                while (s_FixedAccumulator >= step && step > 0)
                {
                    s_FixedAccumulator -= step;
                    Time.fixedTime += step;
                    Each("FixedUpdate", Live());
                }
            }
            finally { Time.s_InFixed = false; }
            Each("Update", Live().Where(b => b.m_Started));
            foreach (var b in Live().ToList())
                foreach (var c in b.m_Coroutines.ToList()) if (!c.m_Done && b.isActiveAndEnabled) c.Step();
            Each("LateUpdate", Live().Where(b => b.m_Started));
            Input.NextFrame();
            Object.FlushDestroyed();
        }

        public static void Frames(int count, float deltaTime = 1f / 60f) { for (int i = 0; i < count; i++) Frame(deltaTime); }

        /// <summary>Runs frames until the condition holds or the real-time timeout passes; sleeps a little between frames so background work (web requests) can finish.</summary>
        public static bool FramesUntil(Func<bool> condition, float timeoutSeconds = 10f, float deltaTime = 1f / 60f)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Frame(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }
    }
}
