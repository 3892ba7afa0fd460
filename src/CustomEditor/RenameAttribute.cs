/*
 * A Unity PropertyAttribute that carries a display name for a field. Its static helpers look the
 * attribute up on a named field of a type and fall back to the field's own name when the attribute
 * is absent.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace DranoBex.Runtime.CustomEditor
{
    using Type = System.Type;

    [AttributeUsage(AttributeTargets.Field|AttributeTargets.Enum, Inherited = true)]
    public class RenameAttribute : PropertyAttribute
    {
        public string name;

        /// <summary>
        /// 标记重命名
        /// </summary>
        public RenameAttribute(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// 根据<paramref name="type"/>以及<paramref name="propName"/>变量名与特性构造<see cref="GUIContent"/>
        /// </summary>
        public static GUIContent GetFieldGUIContent<T>(string propName)
        {
            // Same name lookup as GetFieldName, wrapped in a GUIContent label.
            return new GUIContent(GetFieldName<T>(propName));
        }

        /// <summary>
        /// 获取特性实例绑定的字段名称，如果不存在特性则返回变量名本身
        /// </summary>
        public static string GetFieldName<T>(string propName)
        {
            // For a field hp marked [Rename("Health")] this returns "Health", and for an unmarked
            // hp it returns "hp". The lookup searches fields only, at any visibility. If propName
            // names no field of T, it fails with an exception rather than falling back.
            return GetRenameAttribute(typeof(T), propName)?.name ?? propName;
        }

        /// <summary>
        /// 尝试获取更改后的字段信息，失败时返回字段本身的名称
        /// </summary>
        [Obsolete]
        public static bool TryGetMemberName(FieldInfo field,out string name)
        {
            // Returns true with the attribute's name when the attribute is present. Otherwise it
            // returns false and sets name to the field's declared name.
            RenameAttribute customAttribute = field.GetCustomAttribute(typeof(RenameAttribute)) as RenameAttribute;
            if (customAttribute!=null)
            {
                name = customAttribute.name;
                return true;
            }
            else
            {
                name = field.Name;
                return false;
            }
        }

        /// <summary>
        /// 获取重命名特性
        /// </summary>
        public static RenameAttribute GetRenameAttribute(Type type, string propName)
        {
            // Searches public and non-public fields, both instance and static, of the given type.
            return CanFindPropertyAttribute.GetMyAttribute<RenameAttribute>(type, propName);
        }
    }
}
