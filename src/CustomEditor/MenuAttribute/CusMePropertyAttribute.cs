/*
 * Attribute for fields and properties. It stores a tag path plus optional generic types, all
 * handled by CusMeAttribute.
 */
using System;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    using Type = System.Type;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CusMePropertyAttribute : CusMeAttribute
    {
        public CusMePropertyAttribute(string tagName, params Type[] genericType) : base(tagName, genericType)
        {
        }
    }
}
