/*
 * Hooks Unity's runtime start-up stages, logging a marker for each between RalneviaLogger begin
 * and end calls. At the earliest stage it also subscribes to SceneManager.sceneLoaded. From then
 * on, each scene load gathers every scene component that implements IGuidance and calls Guidance
 * on it. needRefresh decides whether the shared guidances set is rebuilt on that pass or left as
 * it was.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type.Weakly;

namespace DranoBex
{
    /// <summary>
    ///  PlayMode，播放模式。
    ///  动态查询当前IGuidance的MonoBehaviour对象的IGuidance成员函数，并执行
    /// </summary>
    public static class PlayMode
	{
        /// <summary>
        /// While true, each scene load clears guidances and refills it with the components found;
        /// when false the set keeps its last contents.
        /// </summary>
        public static bool needRefresh = true;
        /// <summary>
        /// The HashSet holds each found component once, even if it is found twice in one pass.
        /// </summary>
        public static HashSet<IGuidance> guidances = new HashSet<IGuidance>();

        /// <summary>
        /// SubsystemRegistration is the earliest of these stages, so the handler is attached before
        /// the first scene finishes loading.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void SubsystemRegistration()
        {
            RalneviaLogger.BegineRalneviaDebug();
            Debug.Log(">>>>>>> SubsystemRegistration <<<<<<<");            
            RalneviaLogger.EndRalneviaDebug();

            // This subscription is what makes CallAllAwake run on every scene load.
            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        public static void AfterAssembliesLoaded()
        {
            RalneviaLogger.BegineRalneviaDebug();
            Debug.Log(">>>>>>> AfterAssembliesLoaded <<<<<<<");
            RalneviaLogger.EndRalneviaDebug();
        }


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
        public static void BeforeSplashScreen()
        {
            RalneviaLogger.BegineRalneviaDebug();
            Debug.Log(">>>>>>> BeforeSplashScreen <<<<<<<");
            RalneviaLogger.EndRalneviaDebug();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void BeforeSceneLoad()
        {
            RalneviaLogger.BegineRalneviaDebug();
            Debug.Log(">>>>>>> BeforeSceneLoad <<<<<<<");
            RalneviaLogger.EndRalneviaDebug();
        }


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        public static void AfterSceneLoad()
        {
            RalneviaLogger.BegineRalneviaDebug();
            Debug.Log(">>>>>>> AfterSceneLoad <<<<<<<");
            RalneviaLogger.EndRalneviaDebug();
        }

        private static void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
        {
            CallAllAwake();
        }

        private static void CallAllAwake()
        {
            if (needRefresh)
            {
                // Clearing first drops components from earlier scenes, so the set holds only the
                // current pass.
                guidances.Clear();
                foreach (var guidance in MacroObject.GetAllSceneComponents<IGuidance>())
                {
                    guidances.Add(guidance);
                    guidance.Guidance();
                }
            }
            else
            {
                // Guidance is still called on every found component, but the set is not updated.
                foreach (var guidance in MacroObject.GetAllSceneComponents<IGuidance>())
                {
                    guidance.Guidance();
                }
            }
        }
	}

}
