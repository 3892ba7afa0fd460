/*
 * Picks an assembly from a selector value. Executing, Entry and Calling go straight to the
 * matching static on Assembly. Invest gives null in the one-argument overload and the assembly
 * that defines a given type in the two-argument overload. One more overload takes only the type.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;

namespace DranoBex.Runtime.CustomEditor
{
    using Type = System.Type;
    public static class AssemblyHelper
    {


        /// <summary>
        /// Selector for the GetAssembly overloads. Invest is the only member whose meaning differs
        /// between the two switch-based overloads.
        /// </summary>
        public enum CanBeFindAssemblyType
        {
            Executing,
            Entry,
            Calling,
            Invest
        }

        [CanBeNull]
        internal static Assembly GetAssembly(CanBeFindAssemblyType type = CanBeFindAssemblyType.Entry)
        {
            switch (type)
            {
                case CanBeFindAssemblyType.Executing:
                    return Assembly.GetExecutingAssembly();

                case CanBeFindAssemblyType.Entry:
                    return Assembly.GetEntryAssembly();

                case CanBeFindAssemblyType.Calling:
                    // Gives the assembly of the method that called this one, which differs from
                    // Executing only when the caller sits in another assembly.
                    return Assembly.GetCallingAssembly();

                case CanBeFindAssemblyType.Invest:
                    return null;
            }

            // Reached only for integer values cast to the enum that match no member.
            throw new ArgumentException();
        }


        [CanBeNull]
        internal static Assembly GetAssembly(Type classType)
        {
            return Assembly.GetAssembly(classType);
        }

        [CanBeNull]
        internal static Assembly GetAssembly(CanBeFindAssemblyType type, [CanBeNull] Type classType = null)
        {
            switch (type)
            {
                case CanBeFindAssemblyType.Executing:
                    return Assembly.GetExecutingAssembly();

                case CanBeFindAssemblyType.Entry:
                    return Assembly.GetEntryAssembly();

                case CanBeFindAssemblyType.Calling:
                    return Assembly.GetCallingAssembly();

                case CanBeFindAssemblyType.Invest:
                    // A null classType makes Assembly.GetAssembly throw ArgumentNullException.
                    return Assembly.GetAssembly(classType);
            }

            throw new ArgumentException();
        }

    }

}
