/*
 * Exposes this component's properties and fields as a string-keyed dictionary, built by reflection
 * and cached until marked dirty; each rebuild first disposes the handle returned by the previous
 * one.
 */
using System.Collections.Generic;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Rigour;
using DranoBex.Runtime.Type;
using UnityEngine;
using System;

namespace DranoBex.Runtime.Type.Weakly
{
    public class RalneviaMonoBehaviour : MonoBehaviour
    {
        bool m_snapshootDirty = true;

        private IDisposable m_lastSnapshootDisposed;
        Dictionary<string,object> lastMemberSnapshoot;
        IRigourUtil RigourManager;

        /// <summary>
        /// Writes change only the cached dictionary, not the members themselves, and are lost at
        /// the next rebuild.
        /// </summary>
        public object this[string key] { get => GetSnapshoot()[key]; set => GetSnapshoot(false)[key] = value; }

        protected virtual void Awake()
        {
            RigourManager = RigourToolKit.CurrentKit;
        }
        /// <summary>
        /// Member changes are not detected automatically; call this so the next read rebuilds the
        /// snapshot.
        /// </summary>
        protected void SetDirty() => m_snapshootDirty = true;
        public Dictionary<string,object> GetSnapshoot(bool forceRefresh = false)
        {
            if (!forceRefresh && !m_snapshootDirty) return lastMemberSnapshoot;
            // Released before the out argument below replaces the dictionary reference.
            if (m_lastSnapshootDisposed != null) m_lastSnapshootDisposed.Dispose();
            m_lastSnapshootDisposed = MacroReflection.GetPropertiesAnonymousSnapshoot(this).Endeavor(MacroReflection.GetFieldsAnonymousSnapshoot(this)).ToPooledCollect(out lastMemberSnapshoot);
            this.m_snapshootDirty = false;
            return lastMemberSnapshoot;
        }
    }
}
