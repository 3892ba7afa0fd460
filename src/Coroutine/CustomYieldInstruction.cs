/*
 * Holds a boolean condition, fixed at construction, in a type derived from Unity's
 * YieldInstruction.
 */
using UnityEngine;

namespace DranoBex.Runtime.Coroutine
{
    /// <summary>
    /// 自定义协程等待指令的基类
    /// </summary>
    public class CustomYieldInstruction:YieldInstruction
    {
        bool condition;
        public CustomYieldInstruction(bool condition)
        {
            this.condition = condition;
        }
    }
}
