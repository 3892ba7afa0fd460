/*
 * Looks up Unity assets under Resources by name and keeps each type's loaded assets in a static
 * per-type cache. LoadFile is the entry point. On the first request for a type T it loads all T
 * assets from Resources into a new name-to-asset dictionary, and later requests for T are answered
 * from that dictionary alone. The add and remove methods edit the same cache, and CleanCache
 * empties it so the next LoadFile reads Resources again. GetFileRootPath is separate and only maps
 * a type name to a folder name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary {
    using Type = System.Type;

    /// <summary>
    /// 用于获取Resources中的资源
    /// </summary>
    public static class MacroResources {
        /// <summary>
        /// 建立类型名和文件夹名的键值对。
        /// <para><br/>Key：Resources中的类型名以及合法后缀名。标定一个类型的资源列表或是描述该类型</br></para>
        /// <para><br/>Value：在Assets/Resources中的文件名。标定一个类型的资源列表所在的位置</br></para>
        /// </summary>
        public static readonly Dictionary<string, string> FilePathName = new Dictionary<string, string>() {
            { "Sprite", "Sprite" },
            { "Texture2D", "Sprite" },
            { "Audio", "Audio" },
            { "Font", "Font" },
            { "MonoBehaviour", "Script" },
            { "RuntimeAnimatorController", "Animation" },
            { "PhysicMaterial", "Material" },
            { "Material", "Material" },
            { "Shader", "Material" },
            { "Mesh", "Mesh" },
            { "GameObject","Prefab"},
            { "Scene","Scene"},
        };
        /// <summary>
        /// 获取文件根路径
        /// </summary>
        /// <param name="type"></param> 
        /// <param name="path"></param>
        public static bool GetFileRootPath(Type type, out string path) {
            // Only Type.Name is used, so the namespace is ignored and a custom subclass matches no
            // key.
            string name = type.Name;
            if (FilePathName.TryGetValue(name, out path))
                return true;
            // On a miss TryGetValue has already set path to null, so the caller gets false and a
            // null path after this error is logged.
            Debug.LogError($"在Resources中加载{name}时并未找到一个有效的根路径");
            return false;
        }
        /// <summary>
        /// 获取文件根路径
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static bool GetFileRootPath<T>(out string path) => GetFileRootPath(typeof(T), out path);

        /// <summary>
        /// 缓存的资源，防止重复读取资源池
        /// </summary>
        /// <remarks>
        /// key: Type, 
        /// value: { key: 原资产名, value: 原资产 }
        /// </remarks>
        private static List<KeyValuePair<Type, Dictionary<string, UnityEngine.Object>>> ResourceCache = new List<KeyValuePair<Type, Dictionary<string, UnityEngine.Object>>>();

        /// <returns>找到了返回True，没有找到返回False</returns>
        private static bool FindResourceCache(Type type, out Dictionary<string, UnityEngine.Object> targetNamePair) {
            // Linear search with exact Type equality, so a cache built for a base type is not
            // reused for a derived T.
            foreach (var targetTypePair in ResourceCache) {
                if (targetTypePair.Key == type) {
                    targetNamePair = targetTypePair.Value;
                    return true;
                }
            }

            targetNamePair = null;
            return false;
        }
        /// <returns>增加后的key:<see cref="Type"/>对应的字典value:Dictionary</returns>
        private static Dictionary<string, UnityEngine.Object> AddResoutceCache(Type type) {
            Dictionary<string, UnityEngine.Object> pair = new Dictionary<string, UnityEngine.Object>();
            // The new dictionary is appended without a duplicate check. LoadFile calls this only
            // after FindResourceCache missed.
            ResourceCache.Add(new KeyValuePair<Type, Dictionary<string, UnityEngine.Object>>(type, pair));
            return pair;
        }
        /// <summary>
        /// 清理资源释放缓存
        /// </summary>
        public static void CleanCache() => ResourceCache.Clear();
        /// <summary>
        /// 将单个资产载入缓存
        /// </summary>
        public static void AddObejctToCache<T>(this T target) where T : UnityEngine.Object {
            Type type = typeof(T);
            // The cache key is the static type T at the call site, not the runtime type of the
            // target. A type with no cache first loads it from Resources, as LoadFile would.
            if (!FindResourceCache(type, out var targetNamePair)) {
                LoadFile(target.name, out T _);
                FindResourceCache(type, out targetNamePair);
            }
            // Dictionary.Add throws when the name is already cached for T. That includes a
            // same-named asset that the LoadFile call above just brought in from Resources.
            targetNamePair.Add(target.name, target);
        }
        /// <summary>
        /// 将单个资产在指定类型缓存中移除
        /// </summary>
        /// <remarks>传入资产不会被销毁</remarks>
        public static void RemoveObjectFromCache(this string name, Type type) {
            if (FindResourceCache(type, out var targetNamePair)) {
                // Removing a name that is not cached, or a type with no cache, does nothing.
                targetNamePair.Remove(name);
            }
        }
        /// <summary>
        /// 将单个资产在缓存中移除
        /// </summary>
        /// <remarks>传入资产不会被销毁</remarks>
        public static void RemoveObjectFromCache<T>(this T target) where T : UnityEngine.Object => RemoveObjectFromCache(target.name, typeof(T));

        /// <returns>结果</returns>
        public static bool LoadFile<T>(this string name, out T result) where T : UnityEngine.Object {
            var type = typeof(T);
            // Only the last path segment is matched, because cached keys are bare asset names:
            // "UI/Icon" looks up "Icon".
            var path = Path.GetFileName(name);
            result = default;

            // Once a type has a cache, a name not in it returns false without reading Resources
            // again until CleanCache runs.
            if (FindResourceCache(type, out var targetNamePair)) {
                targetNamePair.TryGetValue(path, out var asset);
                result = asset as T;
                return result != null;
            }
            else {
                targetNamePair = AddResoutceCache(type);

                // 加载资产
                var assets = Resources.LoadAll<T>("");
                foreach (var item in assets) {
                    // When two assets share a name, only the first one returned is cached.
                    if (!targetNamePair.ContainsKey(item.name))
                        targetNamePair.Add(item.name, item);
                    if (item.name == path)
                        result = item;
                }
                // 返回
                return result != null;
            }

        }

    }
}
