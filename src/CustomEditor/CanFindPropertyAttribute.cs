using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DranoBex.Runtime.CustomEditor
{
    using Type = System.Type;

    /// <summary>
    /// 标记此特性的目标可被<see cref="GlobalAttributeTagPair"/>查找
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
        | AttributeTargets.Enum
        | AttributeTargets.Struct
        | AttributeTargets.Constructor)]
    [Obsolete("推荐使用CustomMenuAttribute")]
    public class CanFindPropertyAttribute : Attribute
    {
        /// <summary>
        /// 此特性的标记
        /// </summary>
        public string PropertyTag;

        /// <summary>
        /// Every construction registers this instance under its tag, and reflection builds
        /// attribute instances each time they are read, so the latest read holds the tag.
        /// </summary>
        public CanFindPropertyAttribute(string propertyTag)
        {
            PropertyTag = propertyTag;
            GlobalAttributeTagPair[propertyTag] = this;
        }

        /// <summary>
        /// 取出所有带有<see cref="CanFindPropertyAttribute"/>的<see cref="Field"/>，并将注册项绑定到<see cref="GlobalAttributeTagPair"/>
        /// </summary>
        /// <remarks>注意绑定的是<see cref="Field"/></remarks>
        private static void FictionRelevancy(Assembly assembly=null)
        {
            // With no assembly given, the entry assembly from AssemblyHelper is scanned, or this
            // assembly where there is none (inside the engine runtime).
            assembly ??= AssemblyHelper.GetAssembly(AssemblyHelper.CanBeFindAssemblyType.Entry)
                ?? AssemblyHelper.GetAssembly(AssemblyHelper.CanBeFindAssemblyType.Executing);

            // 特性目标类型为Field特性在此方法中只考虑Field，其它类型不予考虑。

            // 筛选出所有Field成员，并查看它们是否为CanFindPropertyAttribute特性实例并逐一放到元素中，形成类型As元组列表。
            //然后，为它们检查哪些特性是满足它们的条件，并打包。
            IEnumerable<(FieldInfo, CanFindPropertyAttribute)> canFindPropertyAttributes = assembly.GetTypes()
                // 获得所有Field成员
                .SelectMany(t => t.GetFields())
                //取出所有经过检查的CanFindPropertyAttribute特性实例
                //通过都进元组里返回
                .Select(field => (field, field.GetCustomAttributes(selfType, false).FirstOrDefault() as CanFindPropertyAttribute))
                //被返回后满足特性不为空
                .Where(pair => pair.Item2 != null);

            // Entries are keyed by tag, as the constructor registers them; a later field with the
            // same tag replaces the earlier one.
            foreach ((FieldInfo, CanFindPropertyAttribute) item in canFindPropertyAttributes)
            {
                GlobalAttributeTagPair[item.Item2.PropertyTag] = item.Item2;
            }
        }

        /// <summary>
        /// 取得绑定实例目标的自定义特性
        /// </summary>
        public static T GetMyAttribute<T>(Type type, string propName) where T : Attribute
        {
            // The lookup takes instance and static fields of any visibility; an unknown name
            // returns null and the next line then throws NullReferenceException.
            FieldInfo target = type.GetField(propName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (T)target.GetCustomAttribute(typeof(T));
        }
        /// <summary>
        /// Uses the runtime type of obj, so fields declared only on a subclass are found too; a
        /// null obj throws.
        /// </summary>
        public static T GetMyAttribute<T>(object obj, string propName) where T : Attribute => GetMyAttribute<T>(obj.GetType(), propName);


        /// <summary>
        /// 自定义菜单的全局注册表
        /// </summary>
        /// <remarks>
        /// 使用<see cref="CanFindPropertyAttribute"/>特性会将该特性注册到此注册表
        /// </remarks>
        public static Dictionary<string, CanFindPropertyAttribute> GlobalAttributeTagPair = new Dictionary<string, CanFindPropertyAttribute>();

        /// <summary>
        /// 类<see cref="CanFindPropertyAttribute"/>的<see cref="Type"/>信息
        /// </summary>
        static Type selfType = typeof(CanFindPropertyAttribute);
    }
}
