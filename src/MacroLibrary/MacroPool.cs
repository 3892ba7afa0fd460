/*
 * Builds Unity ObjectPool<T> instances for prefab copies and adds bookkeeping around them. Every
 * CreatSimplePool overload funnels into one overload that instantiates the prefab, activates
 * objects on get and deactivates them on release. CreatObjectInOrderPool layers on top of that
 * path: it reparents each object and records its active index in an ObjectPoolSetting, which
 * tracks which objects are out and which are back. UnionSet is a separate serializable wrapper
 * over an ObjectPool<GameObject>. It must have Init called before use, keeps its own set of
 * objects currently out, and tags each instance with a Beacon marker so a release can start from
 * any child component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Pool;
using DranoBex.Runtime.Type.Base;

namespace DranoBex.Runtime.MacroLibrary
{
    /// <summary>
    /// 一个简单缓存池的拓展
    /// </summary>
    public static class MacroPool
    {

        /// <summary>
        /// Shared across every pool type and keyed by the pool instance itself, so an entry stays
        /// until DestroyObjectPool removes it.
        /// </summary>
        [Obsolete]
        static Dictionary<object, object> ObjectPoolHashSetDictionary = new Dictionary<object, object>();

        /// <summary>
        /// Returns the set stored for this pool, or creates, stores and returns a new one when the
        /// pool has no entry; it returns false with a null set only when an entry exists but is not
        /// a HashSetTwins&lt;T&gt; of this T.
        /// </summary>
        [Obsolete]
        internal static bool GetHashSetAnyway<T>(this ObjectPool<T> pool, out HashSetTwins<T> hashSet) where T : class
        {
            if (ObjectPoolHashSetDictionary.TryGetValue(pool, out var hashobj))
            {
                hashSet = hashobj as HashSetTwins<T>;
                if (hashSet != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                hashSet = new HashSetTwins<T>(42);
                ObjectPoolHashSetDictionary.Add(pool, hashSet);
                return true;
            }
        }
        /// <summary>
        /// Drops the pool's entry so a later GetHashSetAnyway call on the same pool builds a fresh
        /// set; the pool itself is left untouched.
        /// </summary>
        [Obsolete]
        internal static void DestroyObjectPool<T>(this ObjectPool<T> pool,bool alsoChild) where T : class
        {
            ObjectPoolHashSetDictionary.Remove(pool);
        }

        /// <summary>
        /// Shortcut for the ordered pool: creates a fresh ObjectPoolSetting and hands it back
        /// through the out parameter, uses GetComponent&lt;T&gt; on the root of each instance and
        /// the component's own gameObject, and passes no extra callbacks.
        /// </summary>
        static public ObjectPool<T> CreatObjectInOrderPool<T>
            (GameObject prefab,
            Transform parent,
            out ObjectPoolSetting<T> setting,
            bool collectioncheck = true,
            int defaultCapacity = 10, int maxSize = 1000)
            where T:Component
        {
            setting= new ObjectPoolSetting<T>();
            return CreatObjectInOrderPool(prefab, parent, a => a.GetComponent<T>(), c => c.gameObject, null, null, null, setting, collectioncheck, defaultCapacity, maxSize);
        }
        static public ObjectPool<T> CreatObjectInOrderPool<T>
            (GameObject prefab, 
            Transform parent,
            Func<GameObject, T> getComponent,
            Func<T, GameObject> getGameobject,
            Action<T,int> onGet, 
            Action<T> onRelease, 
            Action<T> onDestroy, 
            ObjectPoolSetting<T> setting,
            bool collectioncheck = true,
            int defaultCapacity = 10, int maxSize = 1000) where T:Component
        {

            // pool is declared and assigned null first because the get callback below captures it;
            // that callback only reads it inside Get, which can only run after the assignment on
            // the next statement has completed.
            ObjectPool<T> pool=null;

            // The inner simple pool does activation and hide flags; the three lambdas here become
            // its onGet, onRelease and onDestroy, so each runs after that inner work.
            pool = CreatSimplePool<T>(prefab, getComponent, getGameobject,
                (c) =>
                {
                    var trans = getGameobject(c).transform;
                    // Unity's pool already counts the object as active when it calls the get
                    // callback, so CountActive-1 is a zero-based position: the first Get with
                    // nothing released yields 0, the third yields 2.
                    int index = pool.CountActive-1;
                    // worldPositionStays is false, so the instance keeps its local position,
                    // rotation and scale under the new parent instead of being adjusted to hold
                    // its world placement.
                    trans.SetParent(parent, false);
                    // MoveToActive adds to a dictionary, so getting an object that the setting
                    // already lists as active throws.
                    setting.MoveToActive(c,new ObjectPair() { index=index});
                    onGet?.Invoke(c,index);
                },
                (c) =>
                {
                    // Runs after the inner pool has deactivated the object, so the setting lists
                    // it as inactive before the caller's onRelease sees it.
                    setting.MoveToInactive(c);
                    onRelease?.Invoke(c);
                },
                (c) =>
                {
                    // Unity calls this when a release finds the pool already at maxSize, right
                    // after the release callback, or when the pool is cleared; such an object was
                    // already moved to inactive by the release path and is dropped here, leaving
                    // it in neither collection.
                    setting.DestoryInactive(c);
                    onDestroy?.Invoke(c);
                }, collectioncheck, defaultCapacity, maxSize
                );

            // Binding happens after construction because the setting needs the finished pool for
            // its ReleaseAll; a setting already bound to another pool keeps that pool.
            setting.InitSetting(pool);
            return pool;
        }
        /// <summary>
        /// 创建一个简单的对象池，其中Onget方法会激活游戏对象，Onreleas会失活游戏对象。通常你可以在OnGet和OnRelease方法中完成其他组件的逻辑处理或者重置工作。
        /// 指定泛型对象类型来规定向对象池中加入什么样的游戏对象
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="collectioncheck">启用Unity自身的集合检查</param>
        /// <param name="defaultCapacity">默认容量，此容量对应了对象池开始使用时所创建的对象数量</param>
        /// <param name="maxSize">最大容量</param>
        /// <returns></returns>
        static public ObjectPool<T> CreatSimplePool<T>(GameObject prefab, bool collectioncheck = true, int defaultCapacity = 10,  int maxSize = 1000) where T : Component
        {
            // Uses GetComponent<T> on the root of each instance and passes no callbacks, so
            // objects are only activated on get and deactivated on release.
            return CreatSimplePool<T>(prefab, a => a.GetComponent<T>(), c => c.gameObject, null,null,null, collectioncheck, defaultCapacity, maxSize);
        }
        /// <summary>
        /// 创建一个简单的对象池，其中Onget方法会激活游戏对象，Onreleas会失活游戏对象。通常你可以在OnGet和OnRelease方法中完成其他组件的逻辑处理或者重置工作。
        /// 指定泛型对象类型来规定向对象池中加入什么样的游戏对象
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="collectioncheck">启用Unity自身的集合检查</param>
        /// <param name="defaultCapacity">默认容量，此容量对应了对象池开始使用时所创建的对象数量</param>
        /// <param name="maxSize">最大容量</param>
        /// <returns></returns>
        static public ObjectPool<T> CreatSimplePool<T>
            (GameObject prefab, 
            Func<GameObject, T> getComponent,
            Func<T,GameObject> getGameobject, 
            bool collectioncheck = true, int defaultCapacity = 10, int maxSize = 1000) where T : Component
        {
            // Same as the full overload with null onGet, onRelease and onDestroy; the two lookup
            // delegates still must not be null.
            return CreatSimplePool<T>(prefab, getComponent, getGameobject, null, null, null, collectioncheck, defaultCapacity, maxSize); 
        }
        /// <summary>
        /// 创建一个简单的对象池，在创建对象并从池中拿出时，Onget会被调用；将对象放回池或者将池内对象销毁时，OnReleas会被调用,此时对象属性尚未改变，通常你可以在OnGet和OnRelease方法中完成其他组件的逻辑处理或者重置工作。
        /// 指定泛型对象类型来规定向对象池中加入什么样的游戏对象
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="collectioncheck">启用Unity自身的集合检查</param>
        /// <param name="defaultCapacity">默认容量，此容量对应了对象池开始使用时所创建的对象数量</param>
        /// <param name="maxSize">最大容量</param>
        /// <returns></returns>
        static public ObjectPool<T> CreatSimplePool<T>
            (GameObject prefab, 
            Action<T> onGet, 
            Action<T> onRelease, 
            bool collectioncheck = true, int defaultCapacity = 10, int maxSize = 1000) where T : Component
        {
            // Default component lookup on the instance root plus the caller's get and release
            // callbacks; nothing extra runs on destroy.
            return CreatSimplePool<T>(prefab, a=>a.GetComponent<T>(),c=>c.gameObject, onGet, onRelease, null, collectioncheck, defaultCapacity, maxSize);
        }
        /// <summary>
        /// 创建一个简单的对象池，在创建对象并从池中拿出时，Onget会被调用；将对象放回池或者将池内对象销毁时，OnReleas会被调用,此时对象属性尚未改变，通常你可以在OnGet和OnRelease方法中完成其他组件的逻辑处理或者重置工作。
        /// 指定泛型对象类型来规定向对象池中加入什么样的游戏对象
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="collectioncheck">启用Unity自身的集合检查</param>
        /// <param name="defaultCapacity">默认容量，此容量对应了对象池开始使用时所创建的对象数量</param>
        /// <param name="maxSize">最大容量</param>
        /// <returns></returns>
        static public ObjectPool<T> CreatSimplePool<T>
            (GameObject prefab, 
            Func<GameObject,T> getComponent,
            Func<T,GameObject> getGameobject, 
            Action<T> onGet, 
            Action<T> onRelease, 
            Action<T> onDestroy, 
            bool collectioncheck = true, int defaultCapacity = 10, int maxSize = 1000)
            where T : Component
        {
            // All three checks run before any pool exists, so a bad argument fails at creation
            // rather than on the first Get.
            if (prefab == null) throw new System.ArgumentNullException("无法将一个空预制体作为对象池目标，请修复后重试!");

            if (getComponent == null) throw new System.ArgumentNullException("当前对象池并未指定如何获取组件，流程执行失败，请修复后重试！");

            if (getGameobject == null) throw new System.ArgumentNullException("当前对象池并未指定如何获取游戏对象，流程执行失败，请修复后重试！");

            // Sized from maxSize and captured only by the callbacks below, so nothing outside this
            // method can read it.
            HashSetTwins<T> activeOrInactive = new HashSetTwins<T>(maxSize);

            // The create function instantiates the prefab without a parent, so new instances start
            // at the scene root until a callback reparents them; whatever getComponent returns for
            // the clone is what the pool stores.
            return new ObjectPool<T>(()=>getComponent(UnityEngine.Object.Instantiate(prefab)),
                (c) => {
                activeOrInactive.MoveOrAddToA(c);
                  var gameObject = getGameobject(c);
                  gameObject.SetActive(true);
                  // Setting hideFlags to None clears every flag, so an object hidden from the
                  // Inspector becomes visible again when it is taken out.
                  gameObject.hideFlags = HideFlags.None;
                  onGet?.Invoke(c); },
                  (c) => {
                      activeOrInactive.MoveToB(c);
                      // The object is deactivated before the caller's onRelease runs, so that
                      // callback sees it already inactive.
                      getGameobject(c).SetActive(false);
                      onRelease?.Invoke(c); },
                  (c) => {
                      // Unity defers Object.Destroy to the end of the current frame, so onDestroy
                      // still receives a usable component reference.
                      UnityEngine.Object.Destroy(getGameobject(c));
                      onDestroy?.Invoke(c);
                  }, collectioncheck, defaultCapacity, maxSize);
        }
        /// <summary>
        /// 联合集对象池，用于同时控制一种游戏对象预制体和其生成在指定物体下的子级
        /// 不同于标准命名空间中的对象池，许多池化资源需要获取多个特定组件，将联合集对象池放置于游戏对象上时，可以指定Inspector目标游戏对象作为池化对象，
        /// 指定其容器作为统一控制的排序。经过这样的简便设置，可以使用比参数列表简洁明显很多的语句来快捷获取池化对象的各类想要的组件集
        /// </summary>
        [System.Serializable]
        public class UnionSet
        {
            /// <summary>
            /// Null until Init runs, so any Get, release or postpone call made before Init throws a
            /// NullReferenceException.
            /// </summary>
            protected ObjectPool<GameObject> pool = null;
            protected ObjectPoolSetting<UnityEngine.GameObject> poolSetting;
            /// <summary>
            /// When on, each object taken out is moved to the sibling position given by its active
            /// index; see OnGet.
            /// </summary>
            [SerializeField]
            bool setOrder = true;
            /// <summary>
            /// When on, objects are activated on get and deactivated on release; when off, their
            /// active state is left to the join callbacks.
            /// </summary>
            [SerializeField]
            bool setAcitve = true;
            /// <summary>
            /// When on, released objects are hidden from the Inspector and objects taken out have
            /// all hide flags cleared.
            /// </summary>
            [SerializeField]
            bool autoHide = true;
            [SerializeField]
            protected UnityEngine.GameObject prefab;
            [SerializeField]
            protected UnityEngine.Transform parent;
            /// <summary>
            /// Filled in OnGet and emptied in OnRelease or ReleaseAll; DirectlyRelease, IsPooled
            /// and GetAllActive all read it to know which objects are currently out.
            /// </summary>
            HashSet<GameObject> activeList = new HashSet<GameObject>();
            /// <summary>
            /// Set only while ReleaseAll walks activeList, telling OnRelease not to remove from the
            /// set being enumerated.
            /// </summary>
            bool _isAllReleasing = false;
            bool hideInst;
            bool alreadyInit;

            /// <summary>
            /// Optional hooks read each time the matching callback fires, so they can be assigned
            /// before or after Init.
            /// </summary>
            public Action<UnityEngine.GameObject> joinOnCreat = null;
            public Action<UnityEngine.GameObject, int> joinOnGet = null;
            public Action<UnityEngine.GameObject> joinOnRelease = null;
            public Action<UnityEngine.GameObject> joinOnDestroy = null;
            /// <summary>
            /// 需要池化的游戏对象预制体，创建后初始化前可以自由修改，但切忌运行时动态修改
            /// </summary>
            public GameObject Prefab { 
                // Every assignment logs an error but is still applied, and since OnCreat reads
                // prefab when it builds an instance, a change only affects objects created
                // afterwards.
                get=>prefab;
                set {
                    Debug.LogError("联合集对象池正在尝试动态修改预制体目标");
                    prefab = value ;
                }
            }
            /// <summary>
            /// 想要将池化游戏对象放置的容器，创建后初始化前可以自由修改，但切忌运行时动态修改
            /// </summary>
            public Transform Parent { 
                
                get=> parent; 
                set
                {
                    // Same pattern as Prefab: the new parent is applied with an error log, and
                    // only instances created after the change are placed under it.
                    Debug.LogError("联合集对象池正在尝试动态修改容器目标");
                    parent = value; }
            }
            /// <summary>
            /// 完成初始化流程，需要在创建后手动调用
            /// </summary>
            public void Init()
            {
                // A fresh random decimal string for each Init call, used as the prefix in
                // JointName.
                easyRememName=new System.Random().Next(int.MaxValue).ToString();

                if (this.prefab==null) throw new System.ArgumentNullException
                            ("联合集对象池并未指定将要创建的预制体，却期望进行初始化。");

                // A null parent only warns: Instantiate with a null parent places copies at the
                // scene root.
                if (this.parent == null) Debug.LogWarning
                            ("联合对象池并未指定容器目标，将默认放置在当前世界下");

                //方法注入：此处绑定回调合理性无法考虑
                pool = new ObjectPool<GameObject>(OnCreat, OnGet, OnRelease, OnDestroy);
            }
            /// <summary>
            /// 创建时的回调
            /// </summary>
            protected virtual GameObject OnCreat()
            {
                var inst = GameObject.Instantiate(prefab, parent);
                // Every instance gets a Beacon on its root here, which IndirectRelease later uses
                // to find the pooled root from any component below it.
                inst.AddComponent<Beacon>();

                joinOnCreat?.Invoke(inst);
                return inst;
            }
            /// <summary>
            /// 从池中获取时的回调
            /// </summary>
            /// <param name="obj"></param>
            protected virtual void OnGet(UnityEngine.GameObject obj)
            {
                // Same counting as the ordered pool: the pool already counts this object as
                // active, so with three objects out and none returned the index is 2.
                int index= pool.CountActive - 1;
                activeList.Add(obj);

                // SetSiblingIndex counts every child of the parent, including released pooled
                // objects and unrelated children, so the resulting order also depends on what else
                // sits under the same parent.
                if (setOrder) obj.transform.SetSiblingIndex(index);

                if (setAcitve) obj.SetActive(true);

                if (autoHide) obj.hideFlags = HideFlags.None;

                joinOnGet?.Invoke(obj, index);

            }
            /// <summary>
            /// 释放回池调用时的回调
            /// </summary>
            /// <param name="obj"></param>
            protected virtual void OnRelease(UnityEngine.GameObject obj)
            {
                // During ReleaseAll the set is being enumerated, so removal is skipped here and
                // the whole set is cleared afterwards.
                if (!_isAllReleasing) activeList.Remove(obj);

                if (setAcitve) obj.SetActive(false);

                // The OR adds HideInInspector while keeping any other flags; OnGet later resets
                // all flags to None.
                if (autoHide) obj.hideFlags |= HideFlags.HideInInspector;

                joinOnRelease?.Invoke(obj);
            }
            /// <summary>
            /// 池销毁时的回调
            /// </summary>
            /// <param name="obj"></param>
            protected virtual void OnDestroy(UnityEngine.GameObject obj)
            {
                // The hook runs before destruction, so it still sees a live object; the null check
                // uses Unity's overloaded comparison, which also treats an already destroyed
                // object as null.
                joinOnDestroy?.Invoke(obj);
                if (obj != null)
                    GameObject.Destroy(obj);
            }

            string easyRememName;
            /// <summary>
            /// With a prefix of "123" and index 4 this gives "123/4".
            /// </summary>
            string JointName(int index) => $"{easyRememName}/{index}";
            /// <summary>
            /// Takes the text before the first '/' and returns it as an int only when it has more
            /// than one character and parses: "123/4" gives 123, while "7/2" and "ab/1" give -1.
            /// </summary>
            int breakName(string name)
            {
                name=name.Split('/')[0];
                if (name.Length > 1 && int.TryParse(name, out var index)) return index;
                else return -1;
            }
            /// <summary>
            /// 向对象池申请一个已设置的游戏对象
            /// </summary>
            public GameObject Get() => pool.Get();
            public GameObject DirectlyGet<COMPONENTA>
                (out COMPONENTA componentA) where COMPONENTA:Component
            {
                // Each DirectlyGet overload takes one object and looks up every requested type
                // with GetComponent on its root only, so a type missing from the root comes back
                // null.
                var go=pool.Get();

                componentA = go.GetComponent<COMPONENTA>();

                return go; 
            }
            public GameObject DirectlyGet<COMPONENTA,COMPONENTB>
                (out COMPONENTA componentA, out COMPONENTB componentB) where COMPONENTA : Component where COMPONENTB : Component
            {
                var go = pool.Get();
                componentA = go.GetComponent<COMPONENTA>();
                componentB = go.GetComponent<COMPONENTB>();
                return go;
            }

            public GameObject DirectlyGet<COMPONENTA, COMPONENTB,COMPONENTC>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component
            {
                var go = pool.Get();
                componentA = go.GetComponent<COMPONENTA>();
                componentB = go.GetComponent<COMPONENTB>();
                componentC = go.GetComponent<COMPONENTC>();
                return go;
            }
            public GameObject DirectlyGet<COMPONENTA, COMPONENTB, COMPONENTC,COMPONENTD>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC, out COMPONENTD componentD) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component where COMPONENTD : Component
            {
                var go = pool.Get();
                componentA = go.GetComponent<COMPONENTA>();
                componentB = go.GetComponent<COMPONENTB>();
                componentC = go.GetComponent<COMPONENTC>();
                componentD = go.GetComponent<COMPONENTD>();
                return go;
            }
            public GameObject DirectlyGet<COMPONENTA, COMPONENTB, COMPONENTC, COMPONENTD,COMPONENTE>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC, out COMPONENTD componentD,out COMPONENTE componentE) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component where COMPONENTD : Component where COMPONENTE : Component
            {
                var go = pool.Get();
                componentA = go.GetComponent<COMPONENTA>();
                componentB = go.GetComponent<COMPONENTB>();
                componentC = go.GetComponent<COMPONENTC>();
                componentD = go.GetComponent<COMPONENTD>();
                componentE = go.GetComponent<COMPONENTE>();
                return go;
            }
            public GameObject IndirectGet<COMPONENTA>
        (out COMPONENTA componentA) where COMPONENTA : Component
            {
                var go = pool.Get();

                // GetComponentInChildren searches the object and its descendants but skips
                // inactive ones by default, so the GetComponent fallback can still find the
                // component on the root when the object stays inactive, for example with setAcitve
                // off.
                var component = go.GetComponentInChildren<COMPONENTA>();
                if (component == null)
                {
                    component = go.GetComponent<COMPONENTA>();
                }
                componentA = component;

                return go;
            }
            public GameObject IndirectGet<COMPONENTA, COMPONENTB>
                (out COMPONENTA componentA, out COMPONENTB componentB) where COMPONENTA : Component where COMPONENTB : Component
            {
                var go = pool.Get();
                // Unlike the single-type overload there is no root fallback here; each type is
                // searched only with GetComponentInChildren, which returns one match when several
                // children carry that type.
                componentA = go.GetComponentInChildren<COMPONENTA>();
                componentB = go.GetComponentInChildren<COMPONENTB>();
                return go;
            }
            public GameObject IndirectGet<COMPONENTA, COMPONENTB, COMPONENTC>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component
            {
                var go = pool.Get();
                componentA = go.GetComponentInChildren<COMPONENTA>();
                componentB = go.GetComponentInChildren<COMPONENTB>();
                componentC = go.GetComponentInChildren<COMPONENTC>();
                return go;
            }
            public GameObject IndirectGet<COMPONENTA, COMPONENTB, COMPONENTC, COMPONENTD>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC, out COMPONENTD componentD) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component where COMPONENTD : Component
            {
                var go = pool.Get();
                componentA = go.GetComponentInChildren<COMPONENTA>();
                componentB = go.GetComponentInChildren<COMPONENTB>();
                componentC = go.GetComponentInChildren<COMPONENTC>();
                componentD = go.GetComponentInChildren<COMPONENTD>();
                return go;
            }
            public GameObject IndirectGet<COMPONENTA, COMPONENTB, COMPONENTC, COMPONENTD, COMPONENTE>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC, out COMPONENTD componentD, out COMPONENTE componentE) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component where COMPONENTD : Component where COMPONENTE : Component
            {
                var go = pool.Get();
                componentA = go.GetComponentInChildren<COMPONENTA>();
                componentB = go.GetComponentInChildren<COMPONENTB>();
                componentC = go.GetComponentInChildren<COMPONENTC>();
                componentD = go.GetComponentInChildren<COMPONENTD>();
                componentE = go.GetComponentInChildren<COMPONENTE>();
                return go;
            }
            /// <summary>
            /// postponeGo and inPostpone form a single shared slot with no nesting, so a second
            /// StartPostpone overwrites the slot with a newly taken object.
            /// </summary>
            GameObject postponeGo;
            bool inPostpone;
            /// <summary>
            /// 开始一个推迟获取资源,创建无法在此范围外进行获取。
            /// </summary>
            public void StartPostpone()
            {
                inPostpone = true;
                // The object is taken from the pool immediately; every GetByPostpone call returns
                // this same object until EndPostpone.
                postponeGo = pool.Get();
            }
            /// <summary>
            /// 在一个资源推迟获取方法内，获取游戏对象。不能在范围外使用。
            /// </summary>
            /// <returns></returns>
            public GameObject GetByPostpone()
            {
                if (inPostpone)
                {
                    return postponeGo;
                }
                else { ThrowPostponeException(); return null; }
            }
            /// <summary>
            /// 在一个资源推迟获取方法内，获取游戏对象和其一个组件。不能在范围外使用。
            /// </summary>
            /// <param name="componentA"></param>
            /// <returns></returns>
            public GameObject GetByPostpone<COMPONENTA>(out COMPONENTA componentA) where COMPONENTA : Component
            {
                // Out parameters must be assigned on every path, including the throwing one, which
                // is why each else branch in these overloads sets them to default before calling
                // ThrowPostponeException.
                if (inPostpone)
                {
                    componentA = postponeGo.GetComponent<COMPONENTA>();
                    return postponeGo;
                }
                else { componentA = default; ThrowPostponeException(); return null; }
            }
            /// <summary>
            /// 在一个资源推迟获取方法中，获取对象及其组件
            /// </summary>
            /// <typeparam name="COMPONENTA"></typeparam>
            /// <typeparam name="COMPONENTB"></typeparam>
            /// <param name="componentA"></param>
            /// <param name="componentB"></param>
            /// <returns></returns>
            public GameObject GetByPostpone<COMPONENTA, COMPONENTB>
                (out COMPONENTA componentA, out COMPONENTB componentB) where COMPONENTA : Component where COMPONENTB : Component
            {
                if (inPostpone)
                {
                    componentA = postponeGo.GetComponent<COMPONENTA>();
                    componentB = postponeGo.GetComponent<COMPONENTB>();
                    return postponeGo;
                }
                else { componentA = default; componentB = default; ThrowPostponeException(); return null; }
            }
            /// <summary>
            /// 在一个资源推迟获取方法中，获取对象及其组件
            /// </summary>
            /// <typeparam name="COMPONENTA"></typeparam>
            /// <typeparam name="COMPONENTB"></typeparam>
            /// <typeparam name="COMPONENTC"></typeparam>
            /// <param name="componentA"></param>
            /// <param name="componentB"></param>
            /// <param name="componentC"></param>
            /// <returns></returns>
            public GameObject GetByPostpone<COMPONENTA, COMPONENTB, COMPONENTC>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component
            {
                if (inPostpone)
                {
                    componentA = postponeGo.GetComponent<COMPONENTA>();
                    componentB = postponeGo.GetComponent<COMPONENTB>();
                    componentC = postponeGo.GetComponent<COMPONENTC>();
                    return postponeGo;
                }
                else { componentA = default; componentB = default; componentC = default; ThrowPostponeException(); return null; }
            }
            /// <summary>
            /// 在一个资源推迟获取方法中，获取对象及其组件
            /// </summary>
            /// <typeparam name="COMPONENTA"></typeparam>
            /// <typeparam name="COMPONENTB"></typeparam>
            /// <typeparam name="COMPONENTC"></typeparam>
            /// <typeparam name="COMPONENTD"></typeparam>
            /// <param name="componentA"></param>
            /// <param name="componentB"></param>
            /// <param name="componentC"></param>
            /// <param name="componentD"></param>
            /// <returns></returns>
            public GameObject GetByPostpone<COMPONENTA, COMPONENTB, COMPONENTC, COMPONENTD>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC, out COMPONENTD componentD) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component where COMPONENTD : Component
            {
                if (inPostpone)
                {
                    componentA = postponeGo.GetComponent<COMPONENTA>();
                    componentB = postponeGo.GetComponent<COMPONENTB>();
                    componentC = postponeGo.GetComponent<COMPONENTC>();
                    componentD = postponeGo.GetComponent<COMPONENTD>();
                    return postponeGo;
                }
                else
                {
                    componentA = default; componentB = default; componentC = default; componentD = default;
                    ThrowPostponeException();
                    return null;
                }
            }


            /// <summary>
            /// 在一个资源推迟获取方法中，获取对象及其组件
            /// </summary>
            /// <typeparam name="COMPONENTA"></typeparam>
            /// <typeparam name="COMPONENTB"></typeparam>
            /// <typeparam name="COMPONENTC"></typeparam>
            /// <typeparam name="COMPONENTD"></typeparam>
            /// <typeparam name="COMPONENTE"></typeparam>
            /// <param name="componentA"></param>
            /// <param name="componentB"></param>
            /// <param name="componentC"></param>
            /// <param name="componentD"></param>
            /// <param name="componentE"></param>
            /// <returns></returns>
            public GameObject GetByPostpone<COMPONENTA, COMPONENTB, COMPONENTC, COMPONENTD, COMPONENTE>
    (out COMPONENTA componentA, out COMPONENTB componentB, out COMPONENTC componentC, out COMPONENTD componentD, out COMPONENTE componentE) where COMPONENTA : Component where COMPONENTB : Component where COMPONENTC : Component where COMPONENTD : Component where COMPONENTE : Component
            {
                if (inPostpone)
                {
                    componentA = postponeGo.GetComponent<COMPONENTA>();
                    componentB = postponeGo.GetComponent<COMPONENTB>();
                    componentC = postponeGo.GetComponent<COMPONENTC>();
                    componentD = postponeGo.GetComponent<COMPONENTD>();
                    componentE = postponeGo.GetComponent<COMPONENTE>();
                    return postponeGo;
                }
                else
                {
                    componentA = default; componentB = default; componentC = default; componentD = default; componentE = default;
                    ThrowPostponeException();
                    return null;
                }

            }


            private void ThrowPostponeException()
            {
                // Always throws, so the return null after each call to it is never reached.
                throw new System.Exception("无法在推迟作用域外获取正在推迟的池化组件");
            }
            /// <summary>
            /// 结束一个推迟获取资源
            /// </summary>
            /// <returns></returns>
            public void EndPostpone()
            {
                // Only clears the slot; the object taken in StartPostpone stays out of the pool
                // and in activeList until it is released.
                inPostpone = false;
                postponeGo = null;
            }
            /// <summary>
            /// 将此前从池获取的对象释放回池
            /// </summary>
            /// <param name="obj">想要释放的对象，必须是本池控制、并且是目前激活的</param>
            /// <returns></returns>
            public bool DirectlyRelease(UnityEngine.GameObject obj)
            {
                // Checking activeList first means a foreign object or one already returned gives
                // false instead of reaching the pool, whose collection check throws on a double
                // release.
                if (activeList.Contains(obj)
                )
                {
                    pool.Release(obj);

                    return true;
                }
                return false;
            }
            /// <summary>
            /// 将此前从池获取的对象释放回池，此对象不一定工作在正确的物体上，将通过组件寻找绑定并回收绑定物体
            /// </summary>
            /// <param name="component">需要从绑定物体上获取标志组件</param>
            /// <returns></returns>
            public bool IndirectRelease(Component component)
            {
                // Looks on the component's own object first, then GetComponentInParent walks up
                // the hierarchy, so a component on any descendant of a pooled instance finds its
                // root's Beacon.
                var beacon = component.GetComponent<Beacon>();

                if (beacon == null) beacon = component.GetComponentInParent<Beacon>();

                // A Beacon from another UnionSet still fails here, since DirectlyRelease only
                // accepts objects in this wrapper's activeList.
                if (beacon != null && DirectlyRelease(beacon.gameObject)) return true;

                Debug.Log($"无法释放对象{component.name}，也许期望释放的对象并非从属当前池");
                return false;
            }
            /// <summary>
            /// 将所有已出池 的联合池物体释放回池
            /// </summary>
            public void ReleaseAll()
            {
                _isAllReleasing=true;
                // Each Release calls OnRelease, which sees _isAllReleasing and leaves activeList
                // alone; without the flag the set would change during enumeration and the loop
                // would throw.
                foreach (var gameObject in activeList) pool.Release(gameObject);
                _isAllReleasing = false;
                // Clearing after the loop empties the set in one step, matching the objects just
                // returned.
                activeList.Clear();
            }
            /// <summary>
            /// 判定游戏对象是否由本池统一管理目前出池了
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public bool IsPooled(UnityEngine.GameObject obj) => activeList.Contains(obj);
            /// <summary>
            /// [只读]枚举已出池的单个组件，此时不必考虑每个对象的筛选，但需要注意指定的对象类型是否存在于本池的预制体上
            /// </summary>
            /// <typeparam name="COMPONENTA"></typeparam>
            /// <param name="limit"></param>
            public IEnumerable<COMPONENTA> GetWithAccompany<COMPONENTA>( int limit = 10000) where COMPONENTA : Component
            {
                bool isGo = typeof(COMPONENTA) == typeof(GameObject);
                // The iterator is lazy: each item requested takes one more object out of the pool,
                // so enumerating to the end with the default limit takes 10000 objects, while
                // stopping after three takes three.
                while(limit-->0)
                {
                    if(isGo) yield return Get() as COMPONENTA;
                    else { IndirectGet(out COMPONENTA comp); yield return comp; }
                }
            }
            /// <summary>
            /// [只读]枚举已出池的多个组件，此时不必考虑每个对象的3筛选，但需要注意指定的对象类型是否存在于本池的预制体上
            /// </summary>
            public IEnumerable<UnityEngine.GameObject> GetAllActive()
            {
                // Yields straight from activeList, so releasing an object while this enumeration
                // is in progress changes the set and makes the next step throw.
                foreach(var obj in activeList) yield return obj;
            }
        }
        /// <summary>
        /// 自用，标志组件，用于绑定游戏对象，以便于易查询并回收.不建议外部代码引用此类
        /// </summary>
        class Beacon : MonoBehaviour { }

        /// <summary>
        /// playground 对象池游戏对象拓展组件
        /// 当此组件被应用于对象池中时，以下的形式声明，完成组件与对象池的挂载
        /// </summary>
        public class ObjectPoolUnity
        {
            public int Index;
        }

        /// <summary>
        /// Tracks one pool's objects in two collections: active ones in a dictionary with the
        /// ObjectPair recorded when they were taken, and returned ones in a set; the callbacks
        /// built by CreatObjectInOrderPool keep both current, and enumerating the setting yields
        /// only active objects.
        /// </summary>
        [SerializeField]
        public class ObjectPoolSetting<T> : IEnumerable<T> where T :class
        {
            /// <summary>
            /// Set by InitSetting; ReleaseAll dereferences it, so calling ReleaseAll before binding
            /// throws a NullReferenceException.
            /// </summary>
            public ObjectPool<T> objectPool { get; private set; }
            Dictionary<T,ObjectPair> ActiveObjectList=new Dictionary<T,ObjectPair>();
            HashSet<T> InactiveObjectList= new HashSet<T>();

            public IEnumerable<T> ActiveObjects=>ActiveObjectList.Select(a=>a.Key);
            internal IEnumerable<KeyValuePair<T, ObjectPair>> ActiveObjectPairs => ActiveObjectList; 
            public IEnumerable<T> InactiveObjectPairs => InactiveObjectList;
            internal void InitSetting(ObjectPool<T> objectPool)
            {
                // Rebinding to the same pool is accepted silently; a different pool is refused
                // with an error and the first binding stays.
                if(this.objectPool!=null && this.objectPool!=objectPool) 
                {
                    Debug.LogError("同一个对象池设置无法用在多个对象池上");
                }
                else this.objectPool=objectPool;
            }

            internal void MoveToActive(T obj, ObjectPair pair)
            {
                // Removing from the inactive set first keeps an object from being listed in both;
                // a newly created object is simply not found there.
                InactiveObjectList.Remove(obj);
                ActiveObjectList.Add(obj, pair);
            }

            internal void MoveToInactive(T obj)
            {
                // HashSet.Add ignores an object already marked inactive, and Dictionary.Remove
                // ignores one that was not active.
                InactiveObjectList.Add(obj);
                ActiveObjectList.Remove(obj);
            }

            internal void DestoryInactive(T obj)
            {
                // Only the inactive set is touched, because the pool destroys objects while they
                // are being released or already sitting inactive, and both kinds are in that set.
                InactiveObjectList.Remove(obj);
            }

            public bool IsTargetActive(T obj) => ActiveObjectList.ContainsKey(obj);
            public bool IsTargetInactive(T obj) => InactiveObjectList.Contains(obj);
            public bool IsTargetInPool(T obj) => IsTargetActive(obj) || IsTargetInactive(obj);
            public bool TryGetTargetPair(T obj,out ObjectPair pair)
            {
                // The index is the one recorded at Get and is never updated: taking A (0) and B
                // (1), releasing A and then taking C gives C index 1, the same as B.
                return ActiveObjectList.TryGetValue(obj,out pair);
            }
            public void ReleaseAll()
            {
                // ToList takes a snapshot first because each Release calls MoveToInactive, which
                // removes from the dictionary being enumerated and would otherwise throw.
                foreach(var obj in ActiveObjects.ToList()) 
                {
                    objectPool.Release(obj);
                }
            }

           public  IEnumerator<T> GetEnumerator()
            {
                // Enumerates only the active objects; returned ones are reachable through
                // InactiveObjectPairs.
                foreach (var obj in ActiveObjectList) yield return obj.Key;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Per-object data stored when an object is taken out; index can only be set inside this
        /// assembly, so outside code reads it through TryGetTargetPair.
        /// </summary>
        public struct ObjectPair
        {
            public int index { get; internal set; }
        }
    }
}
