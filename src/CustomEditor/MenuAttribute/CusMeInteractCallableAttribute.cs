/*
 * Attribute for fields, properties, methods or events. It stores only a tag path and optional
 * generic types, both via the base class.
 */
using System;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    using Type = System.Type;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event)]
    public class CusMeInteractCallableAttribute : CusMeAttribute
    {
        public CusMeInteractCallableAttribute(string tagName, params Type[] genericType) : base(tagName, genericType)
        {
        }
    }
}
