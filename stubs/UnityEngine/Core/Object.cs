// Stand-in for the Unity engine (no Unity here): Object (identity, destroyed-is-null, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Serializable]
    public partial class Object
    {
        static int s_NextId;
        internal static readonly List<Object> s_Live = new List<Object>();
        internal static readonly List<Object> s_PendingDestroy = new List<Object>();
        readonly int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;

        public Object() { m_InstanceID = --s_NextId; lock (s_Live) s_Live.Add(this); }

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => $"{name} ({GetType().FullName})";
        internal static IEnumerable<Object> AllLive { get { lock (s_Live) return s_Live.ToArray(); } }

        static bool IsAlive(Object o) => !(o is null) && !o.m_Destroyed;
        public static implicit operator bool(Object exists) => IsAlive(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool ax = IsAlive(x), ay = IsAlive(y);
            if (!ax || !ay) return ax == ay;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj)) return;
            // This only queues the object. It stays alive and compares non-null until
            // FlushDestroyed is called, whereas Unity destroys it on its own after the current
            // Update loop.
            s_PendingDestroy.Add(obj);
        }
        internal virtual void DestroyNow() { m_Destroyed = true; lock (s_Live) s_Live.Remove(this); }
        internal static void FlushDestroyed()
        {
            var due = s_PendingDestroy.ToList();
            s_PendingDestroy.Clear();
            foreach (var obj in due) if (IsAlive(obj)) obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyOnLoadScene);
        }

        public static T[] FindObjectsOfType<T>() where T : Object => AllLive.Where(o => o is T && IsInScene(o)).Cast<T>().ToArray();
        static bool IsInScene(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go is null) return o is ScriptableObject;
            return go.scene.isLoaded && go.activeInHierarchy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static Object Instantiate(Object original, Transform parent)
        {
            var clone = Instantiate(original);
            var t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            t?.SetParent(parent, false);
            return clone;
        }
        public static Object Instantiate(Object original)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c) { GameObject.Clone(c.gameObject, out var map); return map[c]; }
            if (original is GameObject go) return GameObject.Clone(go, out _);
            var copy = (Object)original.MemberwiseCloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
        }
        internal object MemberwiseCloneObject()
        {
            // The copy is shallow, so reference-type fields such as lists and arrays are shared
            // with the original, and non-serialized fields keep their values. Unity instead copies
            // an object's fields through serialization.
            var copy = (Object)MemberwiseClone();
            typeof(Object).GetField(nameof(m_InstanceID), BindingFlags.NonPublic | BindingFlags.Instance).SetValue(copy, --s_NextId);
            lock (s_Live) s_Live.Add(copy);
            return copy;
        }
    }
}
