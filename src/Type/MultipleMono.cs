/*
 * Tracks every live instance of a component type T in a static set. Awake adds the instance when
 * it is a T and OnDestroy removes it, and GetInst and Instances read the set. The set is static
 * per closed generic type, so each T has its own collection.
 */
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type
{
    class MultipleBase
    {
        
    }

    /// <summary>
    /// 多例系统，继承自该模板的组件实例会在Awake时登记到全局实例集合中
    /// </summary>
    public class MultipleMonoBase<T> : MonoBehaviour where T : Component
    {
        /// <summary>
        /// Name of the GameObject that InstanceLaunch finds or creates to hold new instances.
        /// </summary>
        internal static string rootNodeName = "[GlobalMultipleInstance]";
        public static T GetInst(int index)
        {
            // Reports an error and returns default when the set is empty or the index is at or
            // past Count.
            if(instances.Count <= 0 || index >= instances.Count)
            { 
                RalneviaLogger.CCError($"期望在全局多例系统上获取的组件索引超出范围 ({index})");
                return default;
            }
            return MacroMath.LandedIndex(instances, index);
        }
        public static int Count => instances.Count;
        public static IEnumerable<T> Instances => instances;
        /// <summary>
        /// A HashSet does not guarantee enumeration order, so the index given to GetInst does not
        /// follow creation order.
        /// </summary>
        private static readonly HashSet<T> instances = new HashSet<T>();
        private static GameObject globalNode = null;
        protected virtual void Awake()
        {
            // Registration needs the subclass to pass itself as T.
            if(this is T t)instances.Add(t);
            else RalneviaLogger.CCError("多例系统成员类型错误：多例系统不可以扩展一个并非自己的类", this);
        }
        protected virtual void Start()
        {

        }
        protected virtual void OnEnable()
        {

        }
        protected virtual void OnDisable()
        {

        }
        protected virtual void OnDestroy()
        {
            if(this is T t)instances.Remove(t);
        }
        /// <summary>
        /// Looks up the root GameObject by name, creates it when none exists, caches it, and adds a
        /// new T to it. Adding the component runs its Awake, which registers it.
        /// </summary>
        private static T InstanceLaunch()
        {
            if(globalNode == null)
            {
                globalNode = GameObject.Find(rootNodeName);
                if(globalNode == null)
                    globalNode = new GameObject(rootNodeName);
            }
            return globalNode.AddComponent<T>();
        }
    }
}
