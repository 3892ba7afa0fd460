/*
 * Wraps a private list of RigourMember behind an ICollection<RigourMember> whose members are all
 * implemented explicitly, so callers must hold it as that interface to add, remove, count or
 * enumerate; each call forwards straight to the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.CustomEditor.MacroMonoAttribute;

namespace DranoBex.Runtime.Rigour
{
    public class RigourMemSet : ICollection<RigourMember>
    {
        private readonly List<RigourMember> m_members = new List<RigourMember>();

        int ICollection<RigourMember>.Count => m_members.Count;
        bool ICollection<RigourMember>.IsReadOnly => true;

        void ICollection<RigourMember>.Add(RigourMember item) => m_members.Add(item);
        void ICollection<RigourMember>.Clear() => m_members.Clear();
        bool ICollection<RigourMember>.Contains(RigourMember item) => m_members.Contains(item);
        void ICollection<RigourMember>.CopyTo(RigourMember[] array, int arrayIndex) => m_members.CopyTo(array, arrayIndex);
        IEnumerator<RigourMember> IEnumerable<RigourMember>.GetEnumerator() => m_members.GetEnumerator();
        /// <summary>
        /// The non-generic enumerator goes through the generic one, so both walk the list in
        /// insertion order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<RigourMember>)this).GetEnumerator();
        bool ICollection<RigourMember>.Remove(RigourMember item) => m_members.Remove(item);
    }
}
