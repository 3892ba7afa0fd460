/*
 * Lets a class become a lazily created singleton by deriving from SingleBase of itself. Instance
 * creates it on first use, and the base constructor registers it. Once an instance exists,
 * constructing a second one throws.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// c#的单例模板，赋值给T，T的使用方法应为T.Instance.foo()
    /// </summary>
    public class SingleBase<T> where T : class
    {
        private static T _instance;
        private static SingleBase<T> _instanceSelf;
        /// <summary>
        /// Double-checked lock. Activator with nonPublic true also works with a private
        /// parameterless constructor, and that construction runs the base constructor below, which
        /// sets _instance.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (typeof(SingleBase<T>))
                    {
                        if (_instance == null)
                        {
                            _instance = (T)Activator.CreateInstance(typeof(T), true); // 使用非公共构造函数
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// True only when the object is also a UnityEngine.Object.
        /// </summary>
        public bool IsUnityObject => this is UnityEngine.Object;
        public static SingleBase<T> InstanceSelf { get => _instanceSelf; set => _instanceSelf = value; }
        /// <summary>
        /// Returns InstanceSelf of SingleMonoBase&lt;K&gt;, not of this class.
        /// </summary>
        public static SingleMonoBase<K> GetAsMonoBase<K>()where K : UnityEngine.Component, T
        {
            return SingleMonoBase<K>.InstanceSelf;
        }
        public SingleBase()
        {
            // Direct construction is allowed only while no instance exists; Instance uses the same
            // path when it creates the first one.
            if(_instance != null)throw new Exception($"单例{typeof(T)}已被实例化");
            _instance = this as T;
            // A class that passes a different T still keeps _instance null and only logs this
            // error.
            if(_instance == null)Debug.LogError($"单例{typeof(T)}并非源自自身");
            _instanceSelf = this;
        }
    }

}
