// Stand-in for the Unity engine (no Unity here): the UnityEngine.UIElements namespace, which a project file imports without using any of its types.
namespace UnityEngine.UIElements
{
    public static partial class UIElementsNamespace { }
}
