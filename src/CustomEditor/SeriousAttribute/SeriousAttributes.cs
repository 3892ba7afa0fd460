/*
 * Declares a marker attribute usable on any target, plus a method-only subclass. Neither carries
 * any data.
 */
using System;

namespace DranoBex.Runtime.CustomEditor.SeriousAttribute
{
    [AttributeUsage(AttributeTargets.All)]
    public class SeriousAttribute : Attribute
    {
        public SeriousAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SeriousMustCallBase:SeriousAttribute
    {
        public SeriousMustCallBase():base()
        {
        }
    }
}
