/*
 * Finds scene components of type T by name through a global rename table, caching hits per T.
 * Static fields of a generic class are separate for each closed type, so each T has its own
 * Instance and namePair cache, while Remapping is shared by all T. GetInstance remaps the name,
 * checks the cache, then scans scene components comparing names case-insensitively.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Weakly
{


    public class RalneviaJumpWire<T> : RalneviaJumpwire where T : Component
    {
        public static T Instance { get; set; }

        /// <summary>
        /// 通过名称进行映射然后返回，然后获取不到对应的组件会报错
        /// </summary>
        /// <param name="name">查询的name 会经过大小写不敏感转换处理</param>
        /// <returns>指定类型的组件</returns>
        public static T GetInstance(string name)
        {
            string mappedName = MappingNameCover(name);
            if (namePair.TryGetValue(mappedName, out var component))
                return component;
            // Reached only on a cache miss; a failed lookup is not cached, so each later call for
            // that name scans again.
            component = MacroObject.GetAllSceneComponents<T>()
                .FirstOrDefault(a => a.name.Equals(mappedName, System.StringComparison.InvariantCultureIgnoreCase));//大小写无影响的配对
            // Instance is taken from the first lookup that runs while it is null, before the found
            // check, so it stays null if that lookup fails.
            if (Instance == null)
                Instance = component;
            if (component == null)
            {
                Debug.LogError("无法找到" + name + "对应的" + typeof(T).Name + "实例");
                return default;
            }
            namePair.Add(mappedName, component);
            return component;
        }


        /// <summary>
        /// Uses the default comparer, so keys differing only in case are cached as separate
        /// entries.
        /// </summary>
        public static Dictionary<string, T> namePair = new Dictionary<string, T>();
    }

    public class RalneviaJumpwire
    {
        /// <summary>
        /// 使用大小写不敏感的映射
        /// </summary>
        private static Dictionary<string, string> Remapping = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);

        //用以设置name到另一个名称的映射
        public static string MappingNameCover(string name)
        {
            if (Remapping.TryGetValue(name, out string remap))
                return remap;
            return name;
        }
        public static void SetMapping(string name, string newName)
        {
            // Dictionary.Add throws when the name is already mapped, comparing case-insensitively.
            Remapping.Add(name, newName);
        }
    }
}
