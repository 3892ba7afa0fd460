/*
 * Tags classes with a string and finds the tagged types in an assembly at runtime. The static
 * lookups scan each type of the given assembly, or the entry assembly from AssemblyHelper when
 * none is given, and keep the types whose CanFindClassAttribute tag matches. A null or empty tag
 * matches every tagged class. The extension class reads the tags back from an object or a type,
 * and also looks types up by tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DranoBex.Runtime.CustomEditor;

namespace Deconstruction.Type.Peculiarity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class CanFindClassAttribute : Attribute
    {
        private static System.Type selfType => typeof(CanFindClassAttribute);
        public string Tag;

        public CanFindClassAttribute()
        {
            Tag = "";
        }

        public CanFindClassAttribute(string tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Enum.ToString gives the member name, so an enum tag matches the same name passed as a
        /// string.
        /// </summary>
        public CanFindClassAttribute(Enum tag)
        {
            Tag = tag.ToString();
        }


        private static IEnumerable<System.Type> GetTypeInAssembly(Assembly assembly, System.Type type) => assembly.GetTypes()
            .Where(t => t.GetCustomAttributes(type, false).Any());

        /// <summary>
        /// FirstOrDefault yields null for types without the attribute, and the Where drops those
        /// before the cast.
        /// </summary>
        private static IEnumerable<CanFindClassAttribute> GetCanFindTypeInAssembly(Assembly assembly) => assembly
            .GetTypes().Select(t => t.GetCustomAttributes(selfType, false).FirstOrDefault())
            .Where(t => t != null)
            .Select(t => t as CanFindClassAttribute);


        //suger func


        public static IEnumerable<System.Type> GetTypeInAssembly(string tag, Assembly assembly = null)
        {
            // A null assembly falls back to the one AssemblyHelper returns for the entry kind.
            if (assembly == null) assembly = AssemblyHelper.GetAssembly(AssemblyHelper.CanBeFindAssemblyType.Entry);
            // A null or empty tag turns off tag matching, so any class carrying the attribute is
            // returned.
            bool ignoreTag = string.IsNullOrEmpty(tag);
            // GetTypes runs now, but the attribute checks are deferred until the result is
            // enumerated.
            return assembly.GetTypes().Select(t =>
                    {
                        var attribute =
                            t.GetCustomAttributes(selfType, false).FirstOrDefault() as CanFindClassAttribute;
                        // For example, asking for tag "A" drops a class tagged "B", and drops any
                        // class without the attribute.
                        if (attribute == null || (!ignoreTag && attribute.Tag != tag)) return null;
                        return t;
                    })
                .Where(t => t != null);
        }

        /// <summary>
        /// Passing string.Empty means every class marked with the attribute in the assembly is
        /// returned.
        /// </summary>
        public static IEnumerable<System.Type> GetTypeInAssembly(Assembly assembly = null) => GetTypeInAssembly(string.Empty, assembly);
    }
    public static class CanFindClassExtend
    {
        /// <summary>
        /// Uses the runtime type of the object, so a derived instance reports the tags on its own
        /// class.
        /// </summary>
        public static IEnumerable<string> GetClassCanFindTag(this object target) =>
            target.GetType().GetClassCanFindTag();


        /// <summary>
        /// 获取特性后缀于该类的标签
        /// </summary>
        public static IEnumerable<string> GetClassCanFindTag(this System.Type type) =>
            type
                .GetCustomAttributes(typeof(CanFindClassAttribute), false)
                .OfType<CanFindClassAttribute>()
                .Select(a => a.Tag);


        /// <summary>
        /// 根据标签查找类型
        /// </summary>
        public static IEnumerable<System.Type> GetClassByCanFindTag(this string tag) => CanFindClassAttribute.GetTypeInAssembly(tag);


        /// <summary>
        /// This overload has no this modifier, so it is called as a plain static method and
        /// searches only the entry assembly.
        /// </summary>
        public static IEnumerable<System.Type> GetClassByCanFindTag(Enum tag) => CanFindClassAttribute.GetTypeInAssembly(tag.ToString());
    }
}
