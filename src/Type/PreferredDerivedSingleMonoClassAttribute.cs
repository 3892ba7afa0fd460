using System;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 标注该类时，将优先选取基类为该类的派生类作为单例
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PreferredDerivedSingleMonoClassAttribute : Attribute
    {
    }
}
