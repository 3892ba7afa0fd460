// Stand-in for the Unity engine (no Unity here): scenes and the scene manager.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed partial class SceneData
    {
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal readonly string name;
        internal bool loaded;
        internal SceneData(string name) => this.name = name;
    }

    public partial struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) => m_Data = data;
        public string name => m_Data?.name;
        public bool isLoaded => m_Data != null && m_Data.loaded;
        public GameObject[] GetRootGameObjects() => m_Data?.roots.ToArray() ?? new GameObject[0];
    }

    public static partial class SceneManager
    {
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static SceneData ActiveSceneData
        {
            get
            {
                // With no scene loaded, first use creates an empty scene with the fixed name
                // SampleScene. Unity instead reports the scene it actually has open.
                if (s_Active == null) { s_Active = new SceneData("SampleScene") { loaded = true }; s_Scenes.Add(s_Active); }
                return s_Active;
            }
        }
        internal static SceneData DontDestroyOnLoadScene => s_DontDestroy ??= new SceneData("DontDestroyOnLoad") { loaded = true };
        internal static IEnumerable<SceneData> LoadedScenes => s_Scenes.Where(s => s.loaded).Concat(s_DontDestroy == null ? new SceneData[0] : new[] { s_DontDestroy });

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);
        public static Scene[] GetAllScenes() => s_Scenes.Select(s => new Scene(s)).ToArray();

        /// <summary>Loads a new empty scene; <paramref name="populate"/> builds its objects before sceneLoaded is raised.</summary>
        internal static Scene Load(string name, System.Action populate, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Scenes.ToList()) Unload(old);
            var data = new SceneData(name) { loaded = true };
            s_Scenes.Add(data);
            var active = s_Active;
            s_Active = data;
            populate?.Invoke();
            if (mode == LoadSceneMode.Additive) s_Active = active ?? data;
            var scene = new Scene(data);
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }
        internal static void Unload(SceneData data)
        {
            foreach (var go in data.roots.ToArray()) go.DestroyNow();
            data.loaded = false;
            s_Scenes.Remove(data);
            if (s_Active == data) s_Active = null;
        }
        internal static void ResetAll()
        {
            foreach (var s in s_Scenes.ToList()) Unload(s);
            if (s_DontDestroy != null) foreach (var go in s_DontDestroy.roots.ToArray()) go.DestroyNow();
            s_DontDestroy = null;
            sceneLoaded = null;
        }
    }
}
