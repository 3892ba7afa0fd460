/*
 * A Flags enum on a long, where each member is a single bit named after a System.Type Is* or Has*
 * property, so several traits can be combined with bitwise OR. Some powers of two are left unused.
 * Members from IsPointer upward exceed 32 bits, so they depend on the long base type.
 */
using System;

namespace DranoBex.Runtime.MacroLibrary
{
    [Flags]
    public enum TypeCast : long
    {
        IsNested = 1L,
        IsVisible = 2L,
        IsNotPublic = 4L,
        IsPublic = 8L,
        IsNestedPublic = 16L,
        IsNestedPrivate = 32L,
        IsNestedFamily = 64L,
        IsNestedAssembly = 128L,
        IsNestedFamANDAssem = 256L,
        IsNestedFamORAssem = 512L,
        IsAutoLayout = 1024L,
        IsLayoutSequential = 2048L,
        IsExplicitLayout = 4096L,
        IsClass = 8192L,
        IsInterface = 16384L,
        IsValueType = 32768L,
        IsAbstract = 65536L,
        IsSealed = 131072L,
        IsEnum = 262144L,
        IsSpecialName = 524288L,
        IsImport = 1048576L,
        IsSerializable = 2097152L,
        IsAnsiClass = 4194304L,
        IsUnicodeClass = 8388608L,
        IsAutoClass = 16777216L,
        IsArray = 33554432L,
        /// <summary>
        /// 2^27; no member uses 2^26.
        /// </summary>
        IsGenericType = 134217728L,
        IsGenericTypeDefinition = 268435456L,
        IsConstructedGenericType = 536870912L,
        IsGenericParameter = 1073741824L,
        IsByRef = 2147483648L,
        /// <summary>
        /// 2^31, the highest value that fits in 32 bits; IsPointer, at 2^32, is the first member
        /// that needs the long base.
        /// </summary>
        IsPointer = 4294967296L,
        IsPrimitive = 8589934592L,
        IsCOMObject = 17179869184L,
        HasElementType = 137438953472L,
        IsContextful = 274877906944L,
        IsMarshalByRef = 549755813888L,
        IsSecurityCritical = 2199023255552L,
        IsSecuritySafeCritical = 4398046511104L,
        IsSecurityTransparent = 8796093022208L,
    }
}
