/*
 * Exposes a cached name-to-value dictionary built from this object's own properties and fields.
 * GetSnapshoot returns the last build unless forced or marked dirty by SetDirty, and the indexer
 * reads and writes through it, so a write changes the dictionary entry, not the member itself.
 */
using System;
using System.Collections.Generic;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type.Weakly
{
    public class RalneviaAppointmentBehaviour : RalneviaSeriousMonoBehaviour
    {

        /// <summary>
        /// 要求管理的这一帧的数据
        /// </summary>
        public object this[string key] { get => GetSnapshoot()[key]; set => GetSnapshoot()[key] = value; }

        protected void SetDirty()
        {
            m_snapshootDirty = true;
        }

        private IDisposable m_lastSnapshootDisposed;
        private Dictionary<string, object> lastMemberSnapshoot;


        /// <summary>
        /// 滤除掉空值并返回所有key与value使用大小写无关的字典
        /// </summary>
        /// <remarks>
        ///<para>这个对象是池化的，请在必要时进行复制，或者使用所有属性方法包含Property和Field都挂接上WithName</para>
        ///</remarks>
        public Dictionary<string, object> GetSnapshoot(bool forceRefresh = false)
        {
            if (!forceRefresh && !m_snapshootDirty)
                return lastMemberSnapshoot;
            // The handle kept from the previous build is disposed before the next build replaces
            // it.
            m_lastSnapshootDisposed?.Dispose();
            m_lastSnapshootDisposed = MacroReflection.GetPropertiesAnonymousSnapshoot(this).Endeavor(MacroReflection.GetFieldsAnonymousSnapshoot(this)).ToPooledCollect(out lastMemberSnapshoot);//快照，在此锁定更新
            m_snapshootDirty = false;
            return lastMemberSnapshoot;
        }

        /// <summary>
        /// Starts true so the first GetSnapshoot call builds a snapshot.
        /// </summary>
        private bool m_snapshootDirty = true;//是否需要刷新

    }
}
