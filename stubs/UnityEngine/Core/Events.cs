// Stand-in for the Unity engine (no Unity here): UnityEngine.Events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time are kept; unlike Unity, there is no RemoveListener and
        /// no persistent listeners set in the Inspector.
        /// </summary>
        protected readonly List<Delegate> listeners = new List<Delegate>();
    }
    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
    }
    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in listeners.ToArray()) d(arg0); }
    }
    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase { }
}
