using System;

namespace DranoBex.Runtime.CustomEditor.MacroMonoAttribute
{
    /// <summary>
    /// 检测null的字段会自动尝试从自身、子物体和父物体寻找符合条件的组件。
    /// </summary>
    public class AutoFindComponent : Attribute
    {
    }
}
