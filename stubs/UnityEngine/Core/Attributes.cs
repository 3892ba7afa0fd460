// Stand-in for the Unity engine (no Unity here): the plain attribute classes and HideFlags.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract partial class PropertyAttribute : Attribute { }
    public partial class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public partial class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public partial class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height) { } }
    public partial class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public System.Type m_Type0;
        public RequireComponent(System.Type requiredComponent) => m_Type0 = requiredComponent;
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed partial class RuntimeInitializeOnLoadMethod : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
    }
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Only four of Unity's HideFlags members are declared here, so the flags that add up to 61
        /// in Unity, such as DontSave, cannot be named on their own.
        /// </summary>
        None = 0, HideInHierarchy = 1, HideInInspector = 2, HideAndDontSave = 61
    }
}

namespace UnityEngine.Internal
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed partial class DefaultValueAttribute : Attribute { public DefaultValueAttribute(string value) { } }
}

namespace UnityEngine.Assertions
{
    /// <summary>The files import this namespace and call nothing in it.</summary>
    public static partial class Assert { }
}
