/*
 * Attribute for fields and properties only. It stores a tag path and optional generic types
 * through CusMeAttribute.
 */
using System;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    using Type = System.Type;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CusMeInteractPropertyAttribute : CusMeAttribute
    {
        public CusMeInteractPropertyAttribute(string tagName, params Type[] genericType) : base(tagName, genericType)
        {
        }
    }
}
