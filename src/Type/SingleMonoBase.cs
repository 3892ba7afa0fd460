/*
 * A generic Unity component base that gives one component of type T a static access point, found
 * under or created beneath one of two shared holder GameObjects. The accessors check an override
 * slot filled through their setters, then a cached instance, then look under the holder and add a
 * new child carrying the component when nothing is found. The scene holder is a plain GameObject,
 * while the other holder is passed to DontDestroyOnLoad. When a derived component wakes, Awake
 * runs Init, which registers it in a static list and claims the cached slots unless they are
 * already filled. All static fields belong to the closed generic type, so each T keeps its own
 * caches, list and holder references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type.Weakly;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DranoBex.Runtime.Type
{
    /// <summary>
    /// 全局唯一的通用单例模式基类
    /// <br/>这个类用于快速构建一个专精于某一单一类型的单例组件，通常用于Manager。
    /// <br/>如果需要根据场景状态实现自动释放，请继承 <see cref="SceneRelativeSingleMonoBase{T}"/> 类的实例或方法。
    /// <br/>如果存在多重多种派生，请使用伪单例模式基类。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SingleMonoBase<T> : MonoBehaviour, IGuidance
                                                    where T : Component
    {
        /// <summary>
        /// 单例存储物体的名称。
        /// <br/>这个名称用于保证即使后续已发生了层级改变的依然可以找到单例存储物体。
        /// </summary>
        private static string globalInstanceName
        {
            // GameObject.Find matches this name, and it finds only active objects, so a persistent
            // holder that has been deactivated or renamed is not found and a second one gets
            // created.
            get => "[GlobalSingleInstance]";
        }

        /// <summary>
        /// 单例存储物体的名称。
        /// <br/>这个名称用于保证即使后续已发生了层级改变的依然可以找到单例存储物体。
        /// </summary>
        private static string instanceName
        {
            get => "[SingleInstance]";
        }
        
        /// <summary>
        /// 派生类型
        /// </summary>
        public static List<Component> SpecificRuntimeClassInstance
        {
            get => specificRuntimeClassInstance;
        }
        
        /// <summary>
        /// 派生类型
        /// </summary>
        /// <param name="target"></param>
        public static string InstanceName(SingleMonoBase<T> target)
        {
            // GetType returns the runtime derived type, so a subclass named Foo yields "Foo
            // (instance)" rather than the generic base name.
            System.Type specificType = target.GetType();
            return specificType.Name + " (instance)";
        }

        /// <summary>
        /// 全局节点
        /// <br/>全局可视节点。这个节点允许新建时进行切换，但会受到场景卸载直接影响。
        /// </summary>
        [Obsolete("命名用法过期，请使用GetWorldParent方法")]
        public static GameObject GlobalNode
        {
            get => GetWorldParent();
        }

        /// <summary>
        /// 全局节点
        /// <br/>场景需求性单例节点。这个节点允许新建时进行切换，但会受到场景卸载直接影响。
        /// </summary>
        [Obsolete("命名用法过期，请使用GetDontDestroyParent方法")]
        public static GameObject DontDestoryGlobalNode
        {
            get => GetDontDestroyParent();
        }

        /// <summary>
        /// 实例对象
        /// </summary>
        private static T m_instance = default(T);

        /// <summary>
        /// 实例代理对象
        /// </summary>
        private static T m_agentInstance = default(T);

        /// <summary>
        /// Override for the self accessors, filled through the InstSelf and GlobalInstSelf setters
        /// and checked before m_selfInstance.
        /// </summary>
        private static SingleMonoBase<T> m_agentSelfInstance = null;

        /// <summary>
        /// The first SingleMonoBase&lt;T&gt; to run Init, or the one an accessor found or created.
        /// </summary>
        private static SingleMonoBase<T> m_selfInstance = null;

        /// <summary>
        /// Each SingleMonoBase&lt;T&gt; is added in Init and removed in OnDestroy, so duplicates
        /// that lost the slot race still appear here.
        /// </summary>
        private static List<Component> specificRuntimeClassInstance = new List<Component>();

        private bool isAlreadyAwake = false;

        public bool IsAlreadyAwake
        {
            get => isAlreadyAwake;
            set => isAlreadyAwake = value;
        }

        /// <summary>
        /// 实例对象
        /// </summary>
        public static T Inst
        {
            get
            {
                // The override is read before the lock is taken, and once set it shadows
                // m_instance for Inst, GlobalInst and LazyInst.
                if (m_agentInstance != null)
                    return m_agentInstance;
                lock (m_SelfLocker)
                {
                    if (m_instance != null) 
                        return m_instance;
                    // For T = Foo, a created child is named "[Foo-I]". AddComponent runs the new
                    // component's Awake at once, so Init may fill m_instance before this
                    // assignment stores the same object again.
                    m_instance = GetOrCreatComponentAtNode<T>(GetWorldParent(), "I");
                    return m_instance;
                }
            }
            set
            {
                lock (m_SelfLocker)
                {
                    m_agentInstance = value;
                }
            }
        }

        /// <summary>
        /// 全局实例对象
        /// </summary>
        public static T GlobalInst
        {
            get
            {
                if (m_agentInstance != null)
                    return m_agentInstance;
                lock (m_SelfLocker)
                {
                    // Inst and GlobalInst share m_instance, so whichever runs first decides the
                    // holder: after Inst creates a scene instance, GlobalInst returns that one
                    // instead of making a persistent one.
                    if (m_instance != null)
                        return m_instance;
                    m_instance = GetOrCreatComponentAtNode<T>(GetDontDestroyParent(), "GI");
                    return m_instance;
                }
            }
            set 
            {
                lock (m_SelfLocker)
                {
                    m_agentInstance = value;
                }
            }
        }
        
        /// <summary>
        /// 实例对象
        /// </summary>
        public static T Instance
        {
            get
            {
                lock (m_SelfLocker)
                {
                    // Unlike Inst, this accessor ignores the override set through the Inst,
                    // GlobalInst or LazyInst setters.
                    if (m_instance != null)
                        return m_instance;
                    m_instance = GetOrCreatComponentAtNode<T>(GetWorldParent(), "IE");
                    return m_instance;
                }
            }
        }

        /// <summary>
        /// 全局实例对象
        /// </summary>
        public static T GlobalInstance
        {
            get
            {
                lock (m_SelfLocker)
                {
                    if (m_instance != null)
                        return m_instance;
                    m_instance = GetOrCreatComponentAtNode<T>(GetDontDestroyParent(), "GIE");
                    return m_instance;
                }
            }
        }

        /// <summary>
        /// 懒加载实例对象
        /// <br/>在该属性被调用时返回实例。
        /// </summary>
        [CanBeNull]
        public static T LazyInst
        {
            get
            {
                lock (m_SelfLocker)
                {
                    if (m_agentInstance != null)
                        return m_agentInstance;
                    if (m_instance != null)
                        return m_instance;
                    // This searches every loaded object of type T, including inactive ones, and
                    // never creates one; only objects in a loaded scene count, not prefab assets.
                    // It returns null when no T exists, and keeps trying again on each later read.
                    m_instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(obj => obj.gameObject.scene.isLoaded);
                    if (m_instance != null) 
                        return m_instance;
                }
                return null;
            }
            set
            {
                lock (m_SelfLocker)
                {
                    m_agentInstance = value;
                }
            }
        }
        
        /// <summary>
        /// 懒加载实例对象
        /// <br/>在该属性被调用时返回实例。
        /// </summary>
        [CanBeNull]
        public static T LazyInstance
        {
            // Only the cached slot is read, without the lock: it gives null until something else
            // has filled it and never searches or creates.
            get => m_instance;
        }

        /// <summary>
        /// 派生类型
        /// </summary>
        public static SingleMonoBase<T> InstSelf
        {
            get
            {
                lock (m_SelfLocker)
                {
                    if (m_agentSelfInstance != null)
                        return m_agentSelfInstance;
                    if (m_selfInstance != null)
                        return m_selfInstance;
                    // When T is the derived class itself, the T component doubles as the self
                    // instance, so one lookup serves both caches.
                    if (TIsAssignableFromSingleMonoBaseT())
                    {
                        var componentInstance = GetOrCreatComponentAtNode<T>(GetWorldParent(), "Iself");
                        if(componentInstance != null)
                            m_selfInstance = componentInstance as SingleMonoBase<T>;
                        if (m_selfInstance != null)
                            return m_selfInstance;
                    }
                    // Reached when T isn't a SingleMonoBase<T>: a bare base component is added,
                    // and its child is named "[SingleMonoBase`1-Iself2]" because the generic
                    // type's Name keeps the arity suffix.
                    m_selfInstance = GetOrCreatComponentAtNode<SingleMonoBase<T>>(GetWorldParent(), "Iself2");
                    return m_selfInstance;
                }
            }
            set
            {
                m_agentSelfInstance = value;
            }
        }

        /// <summary>
        /// 派生类型
        /// </summary>
        public static SingleMonoBase<T> GlobalInstSelf
        {
            get
            {
                lock (m_SelfLocker)
                {
                    if (m_agentSelfInstance != null)
                        return m_agentSelfInstance;
                    if (m_selfInstance != null)
                        return m_selfInstance;
                    // Same resolution order as InstSelf, but under the persistent holder, and
                    // sharing the same m_selfInstance cache.
                    if (TIsAssignableFromSingleMonoBaseT())
                    {
                        var componentInstance = GetOrCreatComponentAtNode<T>(GetDontDestroyParent(), "GIself");
                        if(componentInstance != null)
                            m_selfInstance = componentInstance as SingleMonoBase<T>;
                        if (m_selfInstance != null)
                            return m_selfInstance;
                    }
                    m_selfInstance = GetOrCreatComponentAtNode<SingleMonoBase<T>>(GetDontDestroyParent(), "GIself2");
                    return m_selfInstance;
                }
            }
            set
            {
                m_agentSelfInstance = value;
            }
        }

        private static readonly object m_ParentLocker = new object();

        private static readonly object m_SelfLocker = new object();
        
        /// <summary>
        /// 派生类型
        /// </summary>
        public static SingleMonoBase<T> InstanceSelf
        {
            get
            {
                lock (m_SelfLocker)
                {
                    // No override check here; only the cached self instance or a lookup under the
                    // scene holder is used.
                    if (m_selfInstance != null)
                        return m_selfInstance;
                    if (TIsAssignableFromSingleMonoBaseT())
                    {
                        var componentInstance = GetOrCreatComponentAtNode<T>(GetWorldParent(), "IEself");
                        if(componentInstance != null)
                            m_selfInstance = componentInstance as SingleMonoBase<T>;
                        if (m_selfInstance != null)
                            return m_selfInstance;
                    }
                    m_selfInstance = GetOrCreatComponentAtNode<SingleMonoBase<T>>(GetWorldParent(), "IEself2");
                    return m_selfInstance;
                }
            }
        }

        /// <summary>
        /// 派生类型
        /// </summary>
        public static SingleMonoBase<T> GlobalInstanceSelf
        {
            get
            {
                lock (m_SelfLocker)
                {
                    if (m_selfInstance != null)
                        return m_selfInstance;
                    if (TIsAssignableFromSingleMonoBaseT())
                    {
                        var componentInstance = GetOrCreatComponentAtNode<T>(GetDontDestroyParent(), "GIEself");
                        if(componentInstance != null)
                            m_selfInstance = componentInstance as SingleMonoBase<T>;
                        if (m_selfInstance != null)
                            return m_selfInstance;
                    }
                    m_selfInstance = GetOrCreatComponentAtNode<SingleMonoBase<T>>(GetDontDestroyParent(), "GIEself2");
                    return m_selfInstance;
                }
            }
        }

        /// <summary>
        /// 编辑器单例
        /// <br/>仅可以在编辑器模式下使用，并且已经添加隐藏功能。
        /// </summary>
        [CanBeNull]
        public static T EditorInstance
        {
            get
            {
                if (Application.isEditor)
                {
                    // Reading Instance may create the object; HideAndDontSave then hides it from
                    // the hierarchy and keeps it out of saved scenes. Outside the editor, Instance
                    // is returned unchanged.
                    Instance.gameObject.hideFlags = HideFlags.HideAndDontSave;
                    return Instance;
                }
                else
                    return Instance;
            }
        }

        /// <summary>
        /// 匿名派生类型集合
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> AnonymousInstance
        {
            get
            {
                // This is a lazy iterator, so Instance is read, and possibly created, only when
                // enumeration starts. Fields come first, then properties, then methods.
                foreach (var kvp in MacroReflection.GetFieldsAnonymousSnapshoot(Instance))
                    yield return kvp;
                foreach (var kvp in MacroReflection.GetPropertiesAnonymousSnapshoot(Instance))
                    yield return kvp;
                foreach (var kvp in MacroReflection.GetMethodsAnonymousSnapshoot(Instance))
                    yield return new KeyValuePair<string, object>(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// 实例对象
        /// </summary>
        public static K InstanceSelfAs<K>() where K : SingleMonoBase<T>
        {
            // InstanceSelf may create the object; when the resolved self isn't a K, this throws
            // instead of returning null.
            if (InstanceSelf is K res)
                return res;
            else
                throw new NotImplementedException($"全局静态单例自身意外无法转为目标({typeof(K)})");
        }

        /// <summary>
        /// 全局节点
        /// <br/>场景需求性单例节点。这个节点允许新建时进行切换，但会受到场景卸载直接影响。
        /// </summary>
        static GameObject globalNode = null;

        /// <summary>
        /// 世界节点
        /// <br/>全局可视节点。这个节点允许新建时进行切换，但会受到场景卸载直接影响。
        /// </summary>
        static GameObject sceneNode = null;

        /// <summary>
        /// 获取常驻节点
        /// <br/>场景需求性单例节点。这个节点允许新建时进行切换，但会受到场景卸载直接影响。
        /// </summary>
        protected static GameObject GetDontDestroyParent()
        {
            // Unity's overloaded != treats a destroyed GameObject as null, so a holder lost to
            // destruction is searched for again or recreated.
            if (globalNode != null)
                return globalNode;
            globalNode = GameObject.Find(globalInstanceName);
            if (globalNode != null)
                return globalNode;
            globalNode = new GameObject(globalInstanceName);
            // Only a holder created here is marked; a same-named object found by Find keeps its
            // scene lifetime.
            DontDestroyOnLoad(globalNode);
            return globalNode;
        }

        /// <summary>
        /// 获取常驻节点
        /// <br/>全局可视节点。这个节点允许新建时进行切换，但会受到场景卸载直接影响。
        /// </summary>
        protected static GameObject GetWorldParent()
        {
            if (sceneNode != null)
                return sceneNode;
            sceneNode = GameObject.Find(instanceName);
            if (sceneNode != null)
                return sceneNode;
            // Not marked DontDestroyOnLoad, so it goes away with its scene and the next call
            // builds a fresh one.
            sceneNode = new GameObject(instanceName);
            return sceneNode;
        }

        /// <summary>
        /// 获取指定组件
        /// <br/>如果不存在就创建并使用这个挂载布局。
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="extendName">扩展名称</param>
        /// <typeparam name="K"></typeparam>
        /// <returns></returns>
        protected static K GetOrCreatComponentAtNode<K>(GameObject obj, string extendName)
            where K : Component
        {
            // A new child is made only when this lookup under the holder gives null; otherwise the
            // existing component is reused.
            var existing = MacroObject.GetChildren(obj.transform).GetComponent<K>();
            if (existing != null)
                return existing;
            // For K = AudioManager and extendName "GI", the child is named "[AudioManager-GI]", so
            // the name shows which accessor created it.
            string goName = $"[{typeof(K).Name}-{extendName}]";
            var child = new GameObject(goName);
            child.transform.SetParent(obj.transform);
            // The child is parented before the component is added, so the component's Awake
            // already sees it under the holder.
            return child.AddComponent<K>();
        }

        /// <summary>
        /// 确定类型
        /// </summary>
        /// <returns></returns>
        private static bool TIsAssignableFromSingleMonoBaseT()
        {
            // True when T is SingleMonoBase<T> or derives from it, as in class Foo :
            // SingleMonoBase<Foo>.
            return typeof(SingleMonoBase<T>).IsAssignableFrom(typeof(T));
        }

        /// <summary>
        /// 导向
        /// <br/>
        /// 匿名导向。
        /// </summary>
        void IGuidance.Guidance()
        {
            // The explicit interface method forwards to a protected virtual, so subclasses
            // override OnGuidance rather than the interface member.
            OnGuidance();
        }

        /// <summary>
        /// 导向
        /// <br/>
        /// 允许虚拟导向。
        /// </summary>
        protected virtual void OnGuidance()
        {
            
        }

        protected virtual void Awake()
        {
            // The flag is set before Init, so it is true even when Init rejects this object as a
            // duplicate.
            IsAlreadyAwake = true;

            Init();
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
            // Only the list entry is removed; the cached slots are left for Unity's
            // destroyed-object null checks to treat as empty.
            specificRuntimeClassInstance.Remove(this);
        }

        /// <summary>
        /// 初始化
        /// <br/>将会配置所需的所有对象，或是在复数录入实例时报出警告。
        /// </summary>
        void Init()
        {
            // Init locks m_ParentLocker, not m_SelfLocker, so it does not wait on an accessor that
            // is running this Awake through AddComponent.
            lock (m_ParentLocker)
            {
                specificRuntimeClassInstance.Add(this);
                
                T inst = this as T;

                // The first object to wake keeps the self slot; later ones are logged but stay
                // registered in the list.
                if (m_selfInstance != null)
                {
                    RalneviaLogger.CCError($"单例冲突：存在多个同类型的自身单例对象(SingleMone::{m_selfInstance.name} - {name})，默认忽略。\r\n如果需要重定向，请在基类方法之前调用DestroyInstance。"
                        , this);
                }
                else
                    m_selfInstance = this;

                if (m_instance != null)
                {
                    RalneviaLogger.CCError($"单例冲突：存在多个同类型的全局单例对象({m_instance.name} - {name})，默认忽略。\r\n如果需要重定向，请在基类方法之前调用DestroyInstance。\r\n如果需要通过单例管理复数继承对象，请继承MultipleMonoBase，而不是SingleMonoBase。"
                        , m_instance);
                    // An existing instance is never replaced here; DestroyInstance must clear the
                    // slot first.
                    return;
                }
                // inst is null when this object isn't a T, as with SingleMonoBase<Rigidbody>;
                // m_instance then stays null and the T accessors create their own instance.
                if (inst == null)
                {
                    RalneviaLogger.CCWarning($"单例空警告：单例源类型并非自身({typeof(T)} - {GetType()});\r\n"
                                          + "如果这已经解决或正是期望的用法，请忽略此警告。\r\n否则请在基类方法之后调用AssignInstance手动指派一个单例目标。"
                        , this);
                }

                m_instance = inst;
            }
        }

        /// <summary>
        /// 更改实例
        /// </summary>
        protected void DestroyInstance()
        {
            // The whole GameObjects are destroyed, not just the components, and both slots are
            // reset so a later Init or accessor can claim them.
            if (m_instance != null)
                Destroy(m_instance.gameObject);
            m_instance = default;
            if (m_selfInstance != null)
                Destroy(m_selfInstance.gameObject);
            m_selfInstance = null;
        }

        /// <summary>
        /// 更改实例
        /// </summary>
        /// <param name="inst"></param>
        protected bool AssignInstance(T inst)
        {
            // This succeeds only when the slot is empty and inst is not null: with m_instance
            // null, Equals(null, inst) is true only for a null inst.
            if (m_instance != null || Equals(m_instance, inst))
                return false;
            m_instance = inst;
            return true;
        }

        public void BeginInterceptMethod(string methodName)
        {
        }

        public void StopInterceptMethod(string methodName)
        {
        }

        public void BeginHookToAttribute(string attributeName, Action<object> hookPass)
        {
        }

        public void StopHookToAttribute(string attributeName)
        {
        }
    }
}
