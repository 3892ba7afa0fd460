/*
 * Collects EmbeddedBP members and runs their per-stage callbacks in batches: three main-thread
 * passes (BatchFixedUpdate, BatchUpdate, BatchLateUpdate) and one async pass. Add, Remove and
 * Clear only queue or mark changes. BatchAsyncUpdate applies them at its start, in the order
 * clear, add, remove, so the member list changes only there. Six batch-wide flags are ORed from
 * the members' flags and let a pass return at once when no member uses that stage. The async pass
 * runs the before callbacks, then each member's async callback on the thread pool with a capped
 * count running at once, waits for all of them, then runs the after callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    public class BatchProcessingEmbedded<T>
    {
        /// <summary>
        /// Set by Clear and consumed by UnsafeClear at the start of the next async pass, which
        /// resets it. While it is set, further Clear calls are refused with an error.
        /// </summary>
        private bool _clean;
        // 批处理成员
        private List<EmbeddedBP<T>> _batchProcessList = new List<EmbeddedBP<T>>();
        // 批处理成员：等待添加
        private Queue<EmbeddedBP<T>> _waitAddProcessQueue = new Queue<EmbeddedBP<T>>();
        // 批处理成员：等待移除
        private Queue<EmbeddedBP<T>> _waitRemoveProcessQueue = new Queue<EmbeddedBP<T>>();
        /// <summary>
        /// 线程安全锁
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Caps how many AsyncUpdateAction tasks run at once. A permit is taken before each
        /// Task.Run and given back in that task's finally block.
        /// </summary>
        private SemaphoreSlim _mainTasksSemaphore;
        //  主线程上添加的方法
        public bool MainFixedUpdateActionValid = false;// 主线程更新方法有效性
        public bool MainUpdateActionValid = false;// 主线程更新方法有效性
        public bool MainLateUpdateActionValid = false;// 主线程更新方法有效性
        // 异步线程上添加的方法
        public bool BeforeAsyncUpdateActionValid = false;// 异步线程更新方法有效性
        public bool AsyncUpdateActionValid = false;// 异步线程更新方法有效性
        public bool AfterAsyncUpdateActionValid = false;// 异步线程更新方法有效性
        /// <summary>
        /// Holds a single permit, so only one async pass runs at a time. A call made while another
        /// pass holds it returns at once and does nothing.
        /// </summary>
        private SemaphoreSlim _asyncUpdateSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Raised inside the async pass, after the list has been emptied and the flags reset.
        /// </summary>
        public event Action OnClean;
        /// <summary>
        /// maxConcurrentTasks is the initial count of the task semaphore. It must be at least 1 for
        /// any async callback to start, and SemaphoreSlim throws on a negative count.
        /// </summary>
        public BatchProcessingEmbedded(int maxConcurrentTasks = 8) // 默认最大并行数为8
        {
            _mainTasksSemaphore = 
                new SemaphoreSlim(maxConcurrentTasks);
        }
        /// <summary>
        /// 添加一个批处理成员
        /// </summary>
        /// <param name="item"></param>
        public void Add(EmbeddedBP<T> item)
        {
            // An item that already has a manager, this one or another, is rejected. SetManager
            // runs here at queue time, so a second Add before the next pass is already caught.
            if(item.BatchProcessingManager != null)
            {
                Debug.LogError($"不允许重复添加一个批处理成员");
                return;
            }
            item.SetManager(this);
            // ORing here sets the batch flags before the item is in the list. The passes still
            // check each listed item's own flag, so the early flag only allows the loop to run.
            OrFlag(item);
            _waitAddProcessQueue.Enqueue(item);
        }
        /// <summary>
        /// 移除一个批处理成员
        /// </summary>
        /// <param name="item"></param>
        public void Remove(EmbeddedBP<T> item)
        {
            // Only queued. The item keeps its manager and stays in the list until the next async
            // pass. A null item is accepted here and reported there.
            _waitRemoveProcessQueue.Enqueue(item);
        }
        /// <summary>
        /// 清空元素
        /// </summary>
        public void Clear()
        {
            // Only marks the clear. The list is emptied at the start of the next async pass.
            if(_clean)
            {
                Debug.LogError("批处理器的清空操作可能由于意外的错误或其他原因导致搁置，引发了多次无效的清空，请检查后重试");
                return;
            }
            _clean = true;
        }
        /// <summary>
        /// Reads the live list, so the answer ignores adds and removes still waiting in the queues.
        /// </summary>
        public bool UnsafeContains(EmbeddedBP<T> item)
        {
            return _batchProcessList.Contains(item);
        }
        /// <summary>
        /// 非异步安全方法
        /// </summary>
        private void UnsafeAdd()
        {
            // Contains compares through EmbeddedBP's IEquatable implementation, which compares
            // Keys. Two wrappers around the same Key therefore count as duplicates, and the second
            // one is skipped.
            while(_waitAddProcessQueue.Count > 0)
            {
                var item = _waitAddProcessQueue.Dequeue();
                if(_batchProcessList.Contains(item))
                {
                    Debug.LogError("添加了重复的批处理元素");
                    continue;
                }
                _batchProcessList.Add(item);
                // ORed again on joining, since a Clear in between resets the batch-wide flags.
                OrFlag(item);
                // Runs synchronously on the thread that called BatchAsyncUpdate, because the
                // clear, add and remove steps come before any await.
                item.BeginAsyncAddAction?.Invoke(item);
            }
        }
        /// <summary>
        /// 非异步安全方法
        /// </summary>
        private void UnsafeRemove()
        {
            // The manager is cleared even when the item is not found, so the item can be added
            // again. List.Remove matches by Key, so it removes the first member whose Key is
            // equal. The remove callback runs only when that removal succeeds.
            while(_waitRemoveProcessQueue.Count > 0)
            {
                var item = _waitRemoveProcessQueue.Dequeue();
                if(item == null)
                {
                    Debug.LogError($"期望移除的批处理元素是空的");
                    continue;
                }
                item.SetManager(null);
                if(_batchProcessList.Remove(item))
                    item.BeginAsyncRemoveAction?.Invoke(item);
                else Debug.LogError($"期望移除的批处理元素移除失败");
            }
            // Flags are reset only when the list ends empty. Otherwise they keep their earlier
            // values.
            if(_batchProcessList.Count <= 0)
            {
                ClearFlag();
            }
        }
        /// <summary>
        /// 非异步安全方法
        /// </summary>
        private void UnsafeClear()
        {
            // Each listed item gets the same detach and remove callback as in UnsafeRemove, but
            // with no per-item error handling. A throwing callback escapes to the catch in
            // BatchAsyncUpdate.
            if(!_clean)return;
            // Cleared items are detached like removed ones, so they can be added again.
            foreach (var item in _batchProcessList)
            {
                item.SetManager(null);
                item.BeginAsyncRemoveAction?.Invoke(item);
            }
            _batchProcessList.Clear();
            ClearFlag();
            // _clean is reset only after OnClean, so a Clear called from an OnClean handler is
            // refused with the error in Clear.
            OnClean?.Invoke();
            _clean = false;
        }
        private void ClearFlag()
        {
            MainFixedUpdateActionValid = false;
            MainUpdateActionValid = false;
            MainLateUpdateActionValid = false;
            BeforeAsyncUpdateActionValid = false;
            AsyncUpdateActionValid = false;
            AfterAsyncUpdateActionValid = false;
        }
        /// <summary>
        /// Sets flags but never clears them. Only ClearFlag turns a stage off.
        /// </summary>
        private void OrFlag(EmbeddedBP<T> item)
        {
            MainFixedUpdateActionValid |= item.MainFixedUpdateActionValid;
            MainUpdateActionValid |= item.MainUpdateActionValid;
            MainLateUpdateActionValid |= item.MainLateUpdateActionValid;
            BeforeAsyncUpdateActionValid |= item.BeforeAsyncUpdateActionValid;
            AsyncUpdateActionValid |= item.AsyncUpdateActionValid;
            AfterAsyncUpdateActionValid |= item.AfterAsyncUpdateActionValid;
            
        }
        /// <summary>
        /// 主线程批处理前置执行
        /// </summary>
        public void BatchFixedUpdate()
        {
            // The try wraps the whole loop. An exception in one callback ends the pass, and the
            // items after it are skipped until the next call.
            if(!MainFixedUpdateActionValid)return;
            try
            {
                foreach (var item in _batchProcessList)
                {
                    if(item.MainFixedUpdateActionValid)
                        item.MainFixedUpdateAction(item);
                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogError($"批处理前置更新发生错误：{ex}");
            }
        }
        /// <summary>
        /// 主线程批处理主要执行
        /// </summary>
        public void BatchUpdate()
        {
            // As in BatchFixedUpdate, one throwing callback stops the rest of this pass.
            if(!MainUpdateActionValid)return;
            try
            {
                foreach (var item in _batchProcessList)
                {
                    // An item with a null Key is skipped; the items after it still run.
                    if(item.Key == null)continue;
                    if(item.MainUpdateActionValid)
                        item.MainUpdateAction(item);
                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogError($"批处理主要更新发生错误：{ex}");
            }
        }
        /// <summary>
        /// 主线程批处理后置执行
        /// </summary>
        public void BatchLateUpdate()
        {
            // As in BatchFixedUpdate, one throwing callback stops the rest of this pass.
            if(!MainLateUpdateActionValid)return;
            try
            {
                foreach (var item in _batchProcessList)
                {
                    if(item.MainLateUpdateActionValid)
                        item.MainLateUpdateAction(item);
                }
            }
            catch(System.Exception ex)
            {
                UnityEngine.Debug.LogError($"批处理后置更新发生错误：{ex}");
            }
        }
        /// <summary>
        /// 异步线程批处理执行，线程安全
        /// </summary>
        public async Task BatchAsyncUpdate(bool enableBeforeEvent = true, bool enableAfterEvent = true)
        {
            // Wait(0) tries to take the permit without blocking and reports whether it got it.
            if(!_asyncUpdateSemaphore.Wait(0))return;
            try
            {
                // Clearing first means items queued before a Clear still join afterwards. Example:
                // Add(a) then Clear() leaves a list holding only a. Add(a) then Remove(a) in one
                // pass adds a and then removes it again.
                UnsafeClear();
                UnsafeAdd();
                UnsafeRemove();
            }
            catch(Exception e)
            {
                 // The item whose callback threw has already been dequeued. Items behind it stay
                 // queued for the next pass, and every update stage of this pass is skipped.
                 Debug.LogError("添加或移除回调中存在错误：" + e);
                 _asyncUpdateSemaphore.Release();
                 return;
            }
            // Each before callback has its own try, so one failure is logged and the others still
            // run.
            if(enableBeforeEvent && BeforeAsyncUpdateActionValid)
            foreach(var item in _batchProcessList)
            {
                if(item.BeforeAsyncUpdateActionValid)
                {
                    try
                    {
                        item.BeforeAsyncUpdateAction(item);
                    }
                    catch(Exception e)
                    {
                        Debug.LogError($"{item.Key}执行前置任务时发生错误：" + e);
                    }
                }
            }
            List<Task> tasks = new List<Task>();
            foreach (var item in _batchProcessList)
            {
                if(item.AsyncUpdateActionValid)
                {
                    // Awaiting here throttles the loop itself. With the default of 8, the ninth
                    // task starts only after one of the first eight releases its permit.
                    await _mainTasksSemaphore.WaitAsync(); // 获取信号量许可
                    // The lambda captures the foreach variable, and C# gives each iteration its
                    // own copy, so each task sees its own item.
                    var task = Task.Run(() => 
                    {
                        try
                        {
                            try
                            {
                                item.AsyncUpdateAction(item);
                            }
                            catch(Exception e)
                            {
                                Debug.LogError($"{item}异步批处理更新错误：{e}");
                            }
                        }
                        finally
                        {
                            _mainTasksSemaphore.Release(); // 释放信号量许可
                        }
                    });
                    tasks.Add(task);
                }
            }
            // Task.WhenAll on an empty list completes at once. Exceptions from the tasks are
            // caught inside them, so none reach this await.
            await Task.WhenAll(tasks);
            // After callbacks start only once every async callback of this pass has finished.
            if(enableAfterEvent && AfterAsyncUpdateActionValid)
            foreach(var item in _batchProcessList)
            {
                if(item.AfterAsyncUpdateActionValid)
                {
                    try
                    {
                        item.AfterAsyncUpdateAction(item);
                    }
                    catch(Exception e)
                    {
                        Debug.LogError($"{item.Key}执行前置任务时发生错误：" + e);
                    }
                }
            }
            // The permit is given back here or in the add/remove failure branch, and nowhere else.
            _asyncUpdateSemaphore.Release();

        }
        /// <summary>
        /// Walks both lists backward so that RemoveAt does not shift entries not yet visited. A
        /// pair matches when both Keys are the same reference; the object casts box value-type Keys
        /// separately, so those never match. Each matching pair is removed from both lists, and the
        /// entry from listA (switchA true) or from listB is detached with its remove callback
        /// invoked.
        /// </summary>
        internal static void RemoveMatchingKeys(List<EmbeddedBP<T>> listA, List<EmbeddedBP<T>> listB, bool switchA)
        {
            EmbeddedBP<T> a, b;
            for (int ia = listA.Count - 1; ia >= 0; ia--)
            {
                a = listA[ia];
                for (int ib = listB.Count - 1; ib >= 0; ib--)
                {
                    b = listB[ib];

                    if ((object)a.Key == (object)b.Key)
                    {
                        listA.RemoveAt(ia);
                        listB.RemoveAt(ib);
                        if(switchA)
                        {
                            a.SetManager(null);
                            a.BeginAsyncRemoveAction?.Invoke(a);
                        }
                        else
                        {
                            b.SetManager(null);
                            b.BeginAsyncRemoveAction?.Invoke(b);
                        }
                    }
                }
            }
        }
    }
}
