/*
 * Attribute for fields, properties, methods or events. It stores a menu tag path and optional
 * generic types through CusMeAttribute.
 */
using System;

namespace DranoBex.Runtime.CustomEditor.MenuAttribute
{
    using Type = System.Type;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event)]
    public class CusMeCallableAttribute : CusMeAttribute
    {
        public CusMeCallableAttribute(string tagName, params Type[] genericType) : base(tagName, genericType)
        {
        }
    }
}
