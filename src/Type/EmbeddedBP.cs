/*
 * Wraps one Key with six optional stage callbacks, each paired with a flag, plus add and remove
 * hooks for a BatchProcessingEmbedded. The manager reads the flags to decide which callbacks to
 * call and sets or clears the back-reference through SetManager. Hashing and IEquatable equality
 * follow the Key, so the manager's list treats two wrappers of one Key as the same member.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 批处理成员：可以输入一个类的实例，然后为类提供一个批处理方法，
    /// 可以是指类的某个属性或字段，由使用者自行赋值改变
    /// 
    /// 提供属性指向自身所属的管理器
    /// </summary>
    /// <typeparam name="K">批处理类类型</typeparam>
    public class EmbeddedBP<K> : IEquatable<EmbeddedBP<K>>
    {
        public K Key;
        private BatchProcessingEmbedded<K> batchProcessingManager;
        /// <summary>
        /// Non-null while the item is queued in or held by a manager. The manager sets it to null
        /// again on removal or clear.
        /// </summary>
        public BatchProcessingEmbedded<K> BatchProcessingManager => batchProcessingManager; 
        // 主线程析构前执行
        public Action<EmbeddedBP<K>> MainFixedUpdateAction;
        /// <summary>
        /// The Set methods keep each flag equal to whether its action is non-null. Writing these
        /// public fields directly can leave a flag true with a null action, and the passes call the
        /// action whenever the flag is set.
        /// </summary>
        public bool MainFixedUpdateActionValid;
        // 主线程主要执行
        public Action<EmbeddedBP<K>> MainUpdateAction;
        public bool MainUpdateActionValid;
        // 主线程析构后执行
        public Action<EmbeddedBP<K>> MainLateUpdateAction;
        public bool MainLateUpdateActionValid;
        // 异步线程切换前执行
        public Action<EmbeddedBP<K>> BeforeAsyncUpdateAction;
        public bool BeforeAsyncUpdateActionValid;
        // 异步线程执行
        public Action<EmbeddedBP<K>> AsyncUpdateAction;
        public bool AsyncUpdateActionValid;
        // 异步线程切换后执行
        public Action<EmbeddedBP<K>> AfterAsyncUpdateAction;
        public bool AfterAsyncUpdateActionValid;
        /// <summary>
        /// These two hooks have no flags; the manager invokes them with a null check when the item
        /// joins or leaves.
        /// </summary>
        public Action<EmbeddedBP<K>> BeginAsyncAddAction;
        public Action<EmbeddedBP<K>> BeginAsyncRemoveAction;
        /// <summary>
        /// Setting null also clears the flag. The manager's batch flag stays on until its list
        /// empties or is cleared.
        /// </summary>
        public void SetMainFixedUpdateAction(Action<EmbeddedBP<K>> action)
        {
            MainFixedUpdateAction = action;
            MainFixedUpdateActionValid = action != null;
        }
        public void SetMainUpdateAction(Action<EmbeddedBP<K>> action)
        {
            MainUpdateAction = action;
            MainUpdateActionValid = action != null;
        }
        public void SetMainLateUpdateAction(Action<EmbeddedBP<K>> action)
        {
            MainLateUpdateAction = action;
            MainLateUpdateActionValid = action != null;
        }
        public void SetBeforeAsyncUpdateAction(Action<EmbeddedBP<K>> action)
        {
            BeforeAsyncUpdateAction = action;
            BeforeAsyncUpdateActionValid = action != null;
        }
        public void SetAsyncUpdateAction(Action<EmbeddedBP<K>> action)
        {
            AsyncUpdateAction = action;
            AsyncUpdateActionValid = action != null;
        }
        public void SetAfterAsyncUpdateAction(Action<EmbeddedBP<K>> action)
        {
            AfterAsyncUpdateAction = action;
            AfterAsyncUpdateActionValid = action != null;
        }
        public void SetBeginAsyncAddAction(Action<EmbeddedBP<K>> action)
        {
            BeginAsyncAddAction = action;
        }
        public void SetBeginAsyncRemoveAction(Action<EmbeddedBP<K>> action)
        {
            BeginAsyncRemoveAction = action;
        }

        /// <summary>
        /// True from a successful ShutDown until the queued removal has run its remove callback.
        /// </summary>
        private bool isInShutDownMode = false;
        /// <summary>
        /// 可以为任意类型提供批处理方法
        /// </summary>
        /// <param name="target">批处理类实例</param>
        public EmbeddedBP(K target)
        {
            Key = target;
        }
        public void SetManager(BatchProcessingEmbedded<K> manager)
        {
            batchProcessingManager = manager;
        }
        /// <summary>
        /// Queues removal at the manager's next async pass and returns true. It returns false when
        /// the item has no manager or a shutdown is already pending. OnShutDownRemoved is chained
        /// onto BeginAsyncRemoveAction, so it runs when the manager removes the item.
        /// </summary>
        public bool ShutDown()
        {
            BeginAsyncRemoveAction += OnShutDownRemoved;
            if(batchProcessingManager == null)
            {
                UnityEngine.Debug.LogError("批处理对象不存在于任何管理器中，无法停止");
                return false;
            }
            if(isInShutDownMode)return false;
            isInShutDownMode = true;
            batchProcessingManager.Remove(this);
            return true;
        }
        public override string ToString()
        {
            return "EmbeddedBP+" + Key.ToString();
        }
        /// <summary>
        /// Matches the IEquatable comparison, so a HashSet or Dictionary also treats wrappers of
        /// the same Key as one entry.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
        /// <summary>
        /// Explicit implementation, so EqualityComparer-based lookups such as List.Contains and
        /// List.Remove use it. A direct Equals(object) call still compares references.
        /// </summary>
        bool IEquatable<EmbeddedBP<K>>.Equals(EmbeddedBP<K> other)
        {
            if(other == null)return this == null;
            // Compared null-safely, since an item's Key may be null.
            return EqualityComparer<K>.Default.Equals(other.Key, Key);
        }

        /// <summary>
        /// Detaches itself, so a later ShutDown can attach it again.
        /// </summary>
        private void OnShutDownRemoved(EmbeddedBP<K> removed)
        {
            BeginAsyncRemoveAction -= OnShutDownRemoved;
            isInShutDownMode = false;
        }
    }
}
