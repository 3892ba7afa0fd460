/*
 * Gives Unity's runtime startup stages a static hook point and holds a shared set of objects that
 * implement IGuidance. Unity calls each attributed method at its stage, and only the subsystem
 * registration stage does work, attaching a scene-loaded handler. CallAllAwake gets IGuidance
 * components from MacroObject.GetAllSceneComponents and calls Guidance on each; when needRefresh
 * is true it also rebuilds the guidances set from that result. The set and the flag are public
 * static, so any code can change them between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type.Weakly;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 用来管理 PlayMode 相关功能
    /// </summary>
    public static class PlayMode
    {
        /// <summary>
        /// 此变量需要添加 [RuntimeInitializeOnLoadMethod] 触发操作
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        public static void AfterSceneLoad()
        {
        }

        /// <summary>
        /// 此变量需要添加 [RuntimeInitializeOnLoadMethod] 触发操作
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void BeforeSceneLoad()
        {
        }

        /// <summary>
        /// 此变量需要添加 [RuntimeInitializeOnLoadMethod] 触发操作
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        public static void AfterAssembliesLoaded()
        {
        }

        /// <summary>
        /// 此变量需要添加 [RuntimeInitializeOnLoadMethod] 触发操作
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
        public static void BeforeSplashScreen()
        {
        }

        /// <summary>
        /// 此变量需要添加 [RuntimeInitializeOnLoadMethod] 触发操作
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void SubsystemRegistration()
        {
            // SubsystemRegistration is the earliest of these stages, so the handler is attached
            // before the first scene finishes loading and also sees that first load.
            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        }

        /// <summary>
        /// Unity passes the loaded scene and whether it replaced the open scenes (Single) or was
        /// added to them (Additive).
        /// </summary>
        private static void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
        {
        }

        private static void CallAllAwake()
        {
            { // 从场景中通过寻找获得所有物体
                // The flag decides whether the shared guidances set is rebuilt from this search or
                // left as it is.
                if (needRefresh)
                {
                    // Clearing first means that after the loop the set holds only what this search
                    // returned, so entries for components no longer found are dropped.
                    guidances.Clear();
                    // If the search returns A, B, A, Guidance runs three times, but the set ends
                    // as {A, B} because a HashSet ignores the repeated add.
                    foreach (var guidance in MacroObject.GetAllSceneComponents<IGuidance>())
                    {
                        guidances.Add(guidance);
                        guidance.Guidance();
                    }
                }
                else
                {
                    // The set is not touched here, so components created or destroyed since the
                    // last rebuild are called but not recorded.
                    foreach (var guidance in MacroObject.GetAllSceneComponents<IGuidance>())
                    {
                        guidance.Guidance();
                    }
                }
            }
        }

        /// <summary>
        /// 包含场景中需要调用 <see cref="IGuidance"/> 的物体
        /// 当场景中需要实例化物体时，请将物体添加到 <see cref="IGuidance"/> 中
        /// 当场景中需要销毁物体时，请将物体从 <see cref="IGuidance"/> 中移除
        /// </summary>
        public static HashSet<IGuidance> guidances = new HashSet<IGuidance>(); // 实现新游戏物体加入系统上下文

        /// <summary>
        /// 是否需要刷新
        /// </summary>
        public static bool needRefresh = true;
    }
}
