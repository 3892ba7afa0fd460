// Stand-in for the Unity engine (no Unity here): GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and their life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal SceneData m_Scene;
        bool m_ActiveSelf = true;

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params System.Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            MoveToScene(SceneManager.ActiveSceneData);
            if (components != null) foreach (var c in components) AddComponent(c);
        }

        public Transform transform => (Transform)m_Components[0];
        public Scene scene => new Scene(transform.root.gameObject.m_Scene);
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        void Attach(Component c) { c.m_GameObject = this; m_Components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(System.Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform t2)
            {
                var old = transform;
                t2.CopyFrom(old);
                c.m_GameObject = this;
                m_Components[0] = t2;
                old.m_Destroyed = true;
                return t2;
            }
            Attach(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(System.Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(System.Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().FirstOrDefault();
        public Component[] GetComponentsInChildren(System.Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                list.AddRange(go.GetComponents(type));
                foreach (var child in go.transform.m_Children) Walk(child.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            ChangeActivation(() => m_ActiveSelf = value);
        }
        /// <summary>Runs a change and sends OnEnable/OnDisable to every object whose activeInHierarchy it flipped.</summary>
        internal void ChangeActivation(Action change)
        {
            var all = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            var before = all.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < all.Count; i++)
            {
                bool now = all[i].activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var c in all[i].m_Components.ToArray())
                    if (now) c.Activate(); else c.Deactivate();
            }
        }

        internal void MoveToScene(SceneData scene)
        {
            if (m_Scene == scene) return;
            m_Scene?.roots.Remove(this);
            m_Scene = scene;
            scene.roots.Add(this);
        }

        internal bool m_Destroying;
        internal override void DestroyNow()
        {
            m_Destroying = true;
            var t = transform;
            foreach (var child in t.m_Children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in m_Components.ToArray().Reverse()) c.DestroyNow();
            t.m_Parent?.m_Children.Remove(t);
            m_Scene?.roots.Remove(this);
            base.DestroyNow();
        }

        public static GameObject Find(string name)
        {
            var roots = SceneManager.LoadedScenes.SelectMany(s => s.roots).Where(g => g.activeInHierarchy).ToList();
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var r in roots.Where(r => r.name == parts[0]))
                {
                    var t = r.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return r;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return roots.SelectMany(r => r.transform.SelfAndDescendants()).Select(t => t.gameObject).FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        /// <summary>Deep copy of a hierarchy; references inside it are pointed at the copies.</summary>
        internal static GameObject Clone(GameObject original, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(original, null, map);
            root.name = original.name + "(Clone)";
            foreach (var pair in map)
                for (var type = pair.Value.GetType(); type != typeof(Component) && type != typeof(Object) && type != null; type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(pair.Value) is Object r && map.TryGetValue(r, out var copy))
                            f.SetValue(pair.Value, copy);
            root.m_Scene = null;
            root.MoveToScene(SceneManager.ActiveSceneData);
            foreach (var t in root.transform.SelfAndDescendants().ToList())
                if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.m_Components.ToArray()) c.Activate();
            return root;
        }
        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = (GameObject)src.MemberwiseCloneObject();
            typeof(GameObject).GetField(nameof(m_Components), BindingFlags.NonPublic | BindingFlags.Instance).SetValue(go, new List<Component>());
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                var copy = (Component)c.MemberwiseCloneObject();
                copy.ResetCopy();
                go.Attach(copy);
                map[c] = copy;
            }
            go.transform.m_Parent = parent;
            parent?.m_Children.Add(go.transform);
            foreach (var child in src.transform.m_Children) CopyTree(child.gameObject, go.transform, map);
            return go;
        }
    }

    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject?.name; set { if (m_GameObject != null) m_GameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(System.Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(System.Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual void ResetCopy() { }
        internal virtual void Activate() { }
        internal virtual void Deactivate() { }
        internal override void DestroyNow()
        {
            // Destroying a Transform here destroys its whole GameObject; Unity refuses to destroy
            // a Transform component and logs an error instead.
            if (this is Transform && m_GameObject != null && !m_GameObject.m_Destroying) { m_GameObject.DestroyNow(); return; }
            if (m_GameObject != null && !m_GameObject.m_Destroyed && m_GameObject.activeInHierarchy) Deactivate();
            if (!(this is Transform)) m_GameObject?.m_Components.Remove(this);
            base.DestroyNow();
        }
    }

    public partial class Behaviour : Component
    {
        internal bool m_Awoken, m_IsEnabledCalled;
        /// <summary>
        /// There is no enabled flag here, so this reduces to activeInHierarchy; Unity also requires
        /// the Behaviour to be enabled.
        /// </summary>
        public bool isActiveAndEnabled => gameObject != null && gameObject.activeInHierarchy;
        internal override void ResetCopy() { m_Awoken = false; m_IsEnabledCalled = false; }
        internal override void Activate()
        {
            if (!m_Awoken) { m_Awoken = true; Messages.Send(this, "Awake"); }
            if (!m_IsEnabledCalled && !m_Destroyed) { m_IsEnabledCalled = true; Messages.Send(this, "OnEnable"); }
        }
        internal override void Deactivate() => SendDisable();
        internal virtual void SendDisable() { if (m_IsEnabledCalled) { m_IsEnabledCalled = false; Messages.Send(this, "OnDisable"); } }
        internal override void DestroyNow()
        {
            base.DestroyNow();
            if (m_Awoken) Messages.Send(this, "OnDestroy");
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal bool m_Started;

        /// <summary>
        /// Any construction registers the behaviour with the frame loop, including one made with
        /// new; Unity warns against new for a MonoBehaviour and leaves it unattached to any
        /// GameObject.
        /// </summary>
        public MonoBehaviour() { lock (s_Behaviours) s_Behaviours.Add(this); }
        internal override void ResetCopy()
        {
            base.ResetCopy();
            m_Started = false;
            typeof(MonoBehaviour).GetField(nameof(m_Coroutines), BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, new List<Coroutine>());
            lock (s_Behaviours) s_Behaviours.Add(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine == null) return; routine.Stop(); m_Coroutines.Remove(routine); }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToList()) StopCoroutine(c); }

        internal override void SendDisable()
        {
            if (!gameObject.activeInHierarchy || m_Destroyed) StopAllCoroutines();
            base.SendDisable();
        }
        internal override void DestroyNow()
        {
            StopAllCoroutines();
            base.DestroyNow();
            lock (s_Behaviours) s_Behaviours.Remove(this);
        }
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(System.Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
        internal override void DestroyNow()
        {
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            base.DestroyNow();
        }
    }

    /// <summary>Calls the engine's messages (Awake, Update, ...) by name, as the engine finds them on a script.</summary>
    internal static partial class Messages
    {
        static readonly Dictionary<(System.Type, string), MethodInfo> s_Cache = new Dictionary<(System.Type, string), MethodInfo>();
        internal static MethodInfo Find(System.Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var m)) return m;
                // Only parameterless methods are found, so messages that take an argument, such as
                // OnCollisionEnter(Collision), are never sent; Unity also calls such messages.
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                return s_Cache[(type, name)] = m;
            }
        }
        internal static void Send(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, null);
                if (result is IEnumerator e && target is MonoBehaviour mb && name == "Start") mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException, target); }
        }
    }
}
