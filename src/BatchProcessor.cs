/*
 * Runs registered callbacks from one singleton MonoBehaviour's Update instead of from each owner,
 * spreading them over frames with at most ProcessorCountPerFrame calls per frame. Each entry pairs
 * a callback with an owning script. AddProcess appends an entry, RemoveProcess drops the first
 * matching one, and the AnonymousProcessing event registers callbacks owned by the processor
 * itself. Update walks the list backwards from where the previous frame stopped and then rebuilds
 * the list without entries whose owner has become null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.Type;

// 批量处理代理
// 通过批量处理代理器，可以一次性处理多个事件，而不是每帧每个多次调用Update函数。
// 合并处理多个Update函数的方式，可以有效的减少Unity的引擎调用开销
namespace DranoBex.Runtime
{
    /// <summary>
    /// 批量运算处理器。将事件提交到批量管理器，让事件一次性的执行
    /// </summary>
    public class BatchProcessor : SingleMonoBase<BatchProcessor>
    {
        /// <summary>
        /// 定义一个批量代理类，可以用于创建批量器的操作动作
        /// </summary>
        public class ActionAttribution
        {
            internal Action EventAction;
            internal MonoBehaviour TargetScript;

            public ActionAttribution(MonoBehaviour script, Action action)
            {
                EventAction = action;
                TargetScript = script;
            }
        }
        /// <summary>
        /// Callbacks added through this event are owned by the processor, so the null-owner check
        /// in Update never purges them while it lives; they leave only through remove.
        /// </summary>
        public event Action AnonymousProcessing
        {
            add => AddProcess(value);
            remove => RemoveProcess(value);
        }

        public int ProcessorCountPerFrame = 100;    //每帧执行的数量
        private List<ActionAttribution> needRemove = new List<ActionAttribution>(); // 需要移除的事件源
        internal List<ActionAttribution> ProcessorList; // 处理中的事件源
        /// <summary>
        /// Index of the entry Update handled last. It counts down toward zero and is reset to the
        /// list count once it reaches zero or below, which starts a new pass from the end.
        /// </summary>
        private int lastProcessorIndex = 0; // 最后的事件源索引

        protected override void Awake()
        {
            base.Awake();
            ProcessorList = new List<ActionAttribution>();
        }

        // 按一定数量执行批量操作
        protected virtual void Update()
        {
            // Example with 250 entries and the default 100: successive frames run indices
            // 249..150, then 149..50, then 49..0, and the fourth frame starts over at 249.
            int remaining = ProcessorCountPerFrame;
            if (lastProcessorIndex <= 0) lastProcessorIndex = ProcessorList.Count;
            // 将需要操作的事件源循环处理
            while (--remaining >= 0 && 0 <= --lastProcessorIndex)
            {
                var attribution = ProcessorList[lastProcessorIndex];
                // An entry whose owner is null or destroyed is queued for removal but still runs this frame.
                if (attribution.TargetScript == null) needRemove.Add(attribution);
                attribution.EventAction();
            }
            // 如果到达边界，则清空待处理序列，并将死亡事件源移除
            if (needRemove.Count > 0)
            {
                // Except builds a new list and also collapses repeated references to the same
                // entry.
                ProcessorList = ProcessorList.Except(needRemove).ToList();
                needRemove.Clear();
            }
        }

        /// <summary>
        /// 内部方法。向批量管理器中添加批量操作
        /// </summary>
        /// <param name="actuator">批量操作</param>
        internal protected void AddProcess(Action actuator)
        {
            ProcessorList.Add(new ActionAttribution(this, actuator));
        }

        /// <summary>
        /// 向批量管理器中添加批量操作
        /// </summary>
        /// <param name="actuator">批量操作</param>
        public void AddProcess(MonoBehaviour script, Action actuator)
        {
            ProcessorList.Add(new ActionAttribution(script, actuator));
        }

        /// <summary>
        /// 内部方法。从批量管理器中移除批量操作
        /// </summary>
        /// <param name="actuator">批量操作</param>
        internal protected void RemoveProcess(Action actuator)
        {
            RemoveProcess(a => a.EventAction == actuator && a.TargetScript == this);
        }

        /// <summary>
        /// 从批量管理器中移除批量操作
        /// </summary>
        /// <param name="actuator">批量操作</param>
        public void RemoveProcess(MonoBehaviour script, Action actuator)
        {
            RemoveProcess(a => a.TargetScript == script && a.EventAction == actuator);
        }

        /// <summary>
        /// Removes only the first entry that matches; if nothing matches, the list is left as it
        /// is.
        /// </summary>
        private void RemoveProcess(Func<ActionAttribution, bool> func)
        {
            var remove = ProcessorList.Where(func).FirstOrDefault();
            if (remove != null) ProcessorList.Remove(remove);
        }
    }
}
