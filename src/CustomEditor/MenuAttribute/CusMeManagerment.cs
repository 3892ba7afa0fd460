/*
 * Keeps a per-instance registry of CusMeAttribute-marked fields, keyed by "path(code@hash)", where
 * the hash is the target object's GetHashCode. AddTarget scans the target's type and records a
 * CustomeInfo per marked field. FindCustomeInfo and RemoveTarget rebuild the same key to look up
 * or delete entries, so a target's hash must not change between these calls. Static helpers locate
 * the attributes by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    using Type = System.Type;

    public class CusMeManagerment
    {
        private Dictionary<string, CustomeInfo> InfoDictionary = new Dictionary<string, CustomeInfo>();
        /// <summary>
        /// Captures the text after "code@" up to the next closing parenthesis.
        /// </summary>
        static Regex InstNameRegex = new Regex(@"\(code@([^)]*)\)");

        /// <summary>
        /// 通过<paramref name="attribute"/>的<see cref="CusMeAttribute.GenericType"/>确定路径寻找并返回<paramref name="target"/>
        /// 注册的对象的<see cref="CustomeInfo"/>信息
        /// </summary>
        /// <returns>如果存在<paramref name="target"/>下有<paramref
        /// name="attribute"/>则返回<see langword="true"/>，否则返回<see langword="false"/></returns>
        public bool FindCustomeInfo(object target, CusMeAttribute attribute, out CustomeInfo info)
            => FindCustomeInfo(target, attribute.FullTagPath, out info);
        /// <summary>
        /// 通过<paramref name="attribute"/>的<see cref="CusMeAttribute.GenericType"/>确定路径寻找并返回<paramref name="target"/>
        /// 注册的对象的<see cref="CustomeInfo"/>信息
        /// </summary>
        /// <returns>如果存在<paramref name="target"/>下有<paramref
        /// name="attributePathName"/>则返回<see langword="true"/>，否则返回<see langword="false"/></returns>
        public bool FindCustomeInfo(object target, string attributePathName, out CustomeInfo info)
            => InfoDictionary.TryGetValue(GetObjectInstName(target, attributePathName), out info);
        /// <summary>
        /// For path "Tools/Speed" and hash 42, the key is "Tools/Speed(code@42)".
        /// </summary>
        internal static string GetObjectInstName(object target, string path)
            => $"{path}(code@{target.GetHashCode()})";
        /// <summary>
        /// "Tools/Speed(code@42)" yields hash 42 and true. With no match, hash stays -1 and the
        /// result is false. A match holding non-numeric text makes TryParse set hash to 0 and
        /// return false. If the path itself contains "(code@", its first occurrence is the one
        /// read.
        /// </summary>
        internal static bool TryParseHash(string objectInstName, out int hash)
        {
            var match = InstNameRegex.Match(objectInstName);
            hash = -1;
            return match.Success &&
                int.TryParse(match.Groups[1].Value, out hash);
        }

        public void AddTarget(object target)
        {
            Type targetType = target.GetType();
            // GetAllAttribute sees only public fields, so marked properties, methods and events
            // are never registered. Two fields with the same path on one type, or two targets with
            // equal hash codes, produce a duplicate key; the later entry is logged and skipped.
            foreach ((FieldInfo field, CusMeAttribute attribute) in GetAllAttribute(targetType))
            {
                string instName = GetObjectInstName(target, attribute.FullTagPath);
                if (InfoDictionary.ContainsKey(instName))
                {
                    Debug.LogError($"存在同名的属性特性项 “{instName}” 同名项目将被忽略。");
                    continue;
                }
                CustomeInfo info = new CustomeInfo(field, attribute, target);
                InfoDictionary.Add(instName, info);
            }
        }

        /// <summary>
        /// 移除绑定的<see cref="CusMeAttribute"/>
        /// </summary>
        public void RemoveTarget(object target)
        {
            Type targetType = target.GetType();
            foreach ((FieldInfo field, CusMeAttribute attribute) in GetAllAttribute(targetType))
            {
                // Logs when a key is missing, for instance when the target was never added or its
                // hash code has changed since AddTarget.
                if (!InfoDictionary.Remove(GetObjectInstName(target, attribute.FullTagPath)))
                {
                    Debug.LogError($"属性管理器中特性项 “{attribute.FullTagPath}” 在准备移除之前就被移除。");
                }
            }
        }

        /// <summary>
        /// 清除此实例的所有注册项目
        /// </summary>
        public void Clear()
        {
            InfoDictionary.Clear();
        }

        public static bool TryFindAttribute<T>(object obj, string propName, out FieldInfo field, out T result) where T : CusMeAttribute
            => TryFindAttribute<T>(obj.GetType(), propName, out field, out result);
        /// <summary>
        /// If no field with propName exists, field is null and GetCustomAttribute throws
        /// ArgumentNullException rather than returning false.
        /// </summary>
        public static bool TryFindAttribute<T>(Type type, string propName, out FieldInfo field, out T result) where T : CusMeAttribute
        {
            field = type.GetField(propName, MacroReflection.AllVisibilityMembers);
            result = field.GetCustomAttribute(typeof(T)) as T;
            return result != null;
        }
        /// <summary>
        /// Lazy: fields are read only as the caller enumerates. Because CusMeAttribute is matched
        /// by its base type, any subclass is found. A field carrying two CusMe attributes makes
        /// GetCustomAttribute throw AmbiguousMatchException.
        /// </summary>
        public static IEnumerable<(FieldInfo field, CusMeAttribute attribute)> GetAllAttribute(Type type)
        {
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                if (field.GetCustomAttribute(typeof(CusMeAttribute), true) is CusMeAttribute attribute)
                    yield return (field, attribute);
            }
        }
    }
}
