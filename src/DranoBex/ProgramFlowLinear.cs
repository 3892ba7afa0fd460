/*
 * Runs a queue of coroutine steps one at a time on a MonoBehaviour given by the caller.
 * StartCoroutine starts the front step only when none is running. Each step is expected to call
 * NextCoroutine when it ends, which clears the running step and starts the next one. When the
 * queue is empty, RecoveredCoroutineList is the callback that refills it through AddCoroutine; in
 * loop mode NextCoroutine calls it so the flow starts over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.Type;

namespace DranoBex
{
    public class ProgramFlowLinear : WeaklyObject
    {

        public event Action RecoveredCoroutineList;


        /// <summary>
        /// 当该值为True时，即便已到达协程点，最后点执行完毕后
        /// 再次调用将会继续运行下一个函数。
        /// 
        /// 对于相对独立的线性路径上，无分支流程等，可以使用该模式，将调用一次功能函数的功能简化许多。
        /// 
        /// 当该值为False时，流程执行完毕后不会自动复位，再次调用将报告错误。
        /// </summary>
        public bool LoopProgramFlow
        {
            get { return loopProgramFlow; }
            set
            {
                // The mode can only change while no step is running; otherwise the change is
                // refused and an error is logged.
                if (runningStep == null) loopProgramFlow = value;
                else Debug.LogError("不允许在协程运行中进行处理流程模式的切换");
            }
        }
        bool loopProgramFlow = true;


        /// <summary>
        /// Limit for TryPromoteEmbedded; embeddedLoopCount counts calls since the last reset.
        /// </summary>
        public int MaxEmbeddedLoopCount = 100;
        int embeddedLoopCount = 0;

        Coroutine runningStep;
        LinkedList<IEnumerator> routines = new LinkedList<IEnumerator>();

        bool firstTime = true;
        MonoBehaviour runner;
        /// <summary>
        /// assure is the MonoBehaviour that hosts every step's coroutine; with executeImmediately
        /// the first step starts at once, so the callback must be able to fill the queue.
        /// </summary>
        public ProgramFlowLinear(Action recoveredListTodo, MonoBehaviour assure, bool executeImmediately = true, bool loopProgram = true)
        {
            RecoveredCoroutineList = recoveredListTodo;
            runner = assure;
            loopProgramFlow = loopProgram;
            firstTime = true;
            if (executeImmediately) StartCoroutine();
        }

        public void AddCoroutine(IEnumerator routine)
        {
            routines.AddLast(routine);
        }

        public void StartCoroutine()
        {
            if (runningStep == null)
            {
                // On the first start with an empty queue the refill callback runs once, whatever
                // the loop mode.
                if (firstTime && routines.Count <= 0) RecoveredCoroutineList();
                if (routines.Count <= 0)
                {
                    Debug.LogError("协程步骤为空，可能是并非初始，或复位栈为空");
                    return;
                }
                // The step is started before it is taken off the queue, and runningStep blocks
                // further starts until NextCoroutine clears it.
                runningStep = runner.StartCoroutine(routines.First.Value);
                routines.RemoveFirst();
                firstTime = false;
            }
        }

        /// <summary>
        /// 依次执行流程列表的步骤，直到再次呼叫理应由开始/复活/全新地从新调用，流程自动继续相应的流程性工作。
        /// 为了方式流程长度不合理引起的错误，或复活流程在意外情况循环数过多，可以通过
        /// 使用 bool TryPromoteEmbedded() 来配合使用检查和重启流程执行
        /// </summary>
        public void NextCoroutine()
        {
            // In non-loop mode an empty queue is not refilled, so the StartCoroutine call below
            // logs an error and returns.
            if (loopProgramFlow && routines.Count <= 0) RecoveredCoroutineList();
            // Clearing runningStep is what lets StartCoroutine begin the next step; otherwise it
            // would do nothing.
            if (runningStep != null) runningStep = null;
            else Debug.LogError("执行的协程步骤来自初始？");
            StartCoroutine();
        }


        /// <summary>
        /// 尝试提升嵌入的执行次数。如果执行次数超过设定的执行次数，计数清零并返回true
        /// 更小的执行次数意味着，更小的执行深度，将导致执行次数非正常增加的行为提前终止
        /// </summary>
        public bool TryPromoteEmbedded()
        {
            // With MaxEmbeddedLoopCount at 100, calls 1 to 100 return false, call 101 returns
            // true, and counting starts again from zero.
            if (++embeddedLoopCount > MaxEmbeddedLoopCount)
            {
                embeddedLoopCount = 0;
                return true;
            }
            return false;
        }
    }
}
