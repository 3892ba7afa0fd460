// Stand-in for the Unity engine (no Unity here): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is fixed at false unless a subclass overrides it, so yielding a bare AsyncOperation
        /// never resumes; in Unity, the engine reports when the operation completes.
        /// </summary>
        public virtual bool isDone => false;
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        static readonly object s_NextFrame = new object();
        object m_Wait;
        int m_ResumeFrame;
        float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }
        internal void Stop() { m_Done = true; m_Stack.Clear(); }

        bool Waiting()
        {
            switch (m_Wait)
            {
                case null: return false;
                case Coroutine c: return !c.m_Done;
                case AsyncOperation op: return !op.isDone;
                case WaitForSeconds _: return Time.time < m_ResumeTime;
                default: return Time.frameCount < m_ResumeFrame;
            }
        }

        /// <summary>Runs the routine up to its next wait; returns true when it has ended.</summary>
        internal bool Step()
        {
            while (!m_Done)
            {
                if (Waiting()) return false;
                m_Wait = null;
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); break; }
                if (m_Done) break; // stopped from inside its own step
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) m_Done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: m_Stack.Push(nested); continue;
                    case WaitForSeconds w: m_ResumeTime = Time.time + w.m_Seconds; m_Wait = w; break;
                    case Coroutine c: m_Wait = c; break;
                    case AsyncOperation op: m_Wait = op; break;
                    // Any other yielded value, including null, resumes on the next frame; this
                    // stub has no end-of-frame or after-FixedUpdate resume points, which Unity
                    // has.
                    default: m_ResumeFrame = Time.frameCount + 1; m_Wait = s_NextFrame; break;
                }
            }
            m_Owner.m_Coroutines.Remove(this);
            return true;
        }
    }
}
