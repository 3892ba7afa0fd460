/*
 * Base MonoBehaviour for UI components that adds accessors and operator overloads so instances can
 * be compared, collected, toggled and walked like values. The equality operators first screen
 * plain C# null references through CompareNullCheck. They then compare by base equality,
 * Transform, GameObject, component type, name, instance ID, position or rotation, depending on the
 * other operand. The sequence + and - operators build lazily evaluated lists that append to or
 * filter by those same comparisons. The unary operators change the GameObject (hierarchy
 * visibility, active state) or step through siblings under the same parent, while a static linked
 * list is shared by all instances and OnDestroy unlinks this instance's node when one is set.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using DranoBex.Runtime.MachineID.Restrictedly;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.Type
{
    public class WeaklyMonoBase : MonoBehaviour, IEnumerable<WeaklyMonoBase>, IDisposable
    {
        /// <summary>
        /// Shared by every instance of every subclass; holding each instance's own node lets
        /// OnDestroy unlink it in constant time without searching the list.
        /// </summary>
        private static readonly LinkedList<WeaklyMonoBase> weaklies = new LinkedList<WeaklyMonoBase>();
        /// <summary>
        /// Stays null until something links this instance into the shared list, and OnDestroy reads
        /// null as nothing to unlink.
        /// </summary>
        private LinkedListNode<WeaklyMonoBase> selfWeaklies;

        // === Cache ===
        private RectTransform rectTransform;

        /// <summary>
        /// Tests plain C# references only, not Unity's destroyed-object null. It returns true when
        /// both operands exist, so the caller goes on to its real comparison, and false when either
        /// is null, with bothEqualNull then holding the answer. Example: (null, null) gives false
        /// and true, so == yields true; (null, obj) gives false and false, so == yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool CompareNullCheck(UnityEngine.Object lhs, UnityEngine.Object rhs, out bool bothEqualNull)
        {
            if (ReferenceEquals(rhs, null))
            {
                bothEqualNull = ReferenceEquals(lhs, null);
                return false;
            }
            if (ReferenceEquals(lhs, null))
            {
                bothEqualNull = ReferenceEquals(rhs, null);
                return false;
            }
            bothEqualNull = false;
            return true;
        }

        /// <summary>
        /// The instance ID is cast to ulong first, so a negative ID such as -5 becomes
        /// 18446744073709551611 before MurmurFinalize; the result is that value's decimal text.
        /// </summary>
        private static string GetWeakHashID(WeaklyMonoBase obj) => ((ulong)obj.GetInstanceID()).MurmurFinalize().ToString();

        /// <summary>
        /// Lifted comparison: with a null Instance the expression is null == false, which is false,
        /// so only an existing instance whose IsValidated is false gives true.
        /// </summary>
        protected static bool IsFilteringRuleObject() => RalneviaValidation.Instance?.IsValidated == false;

        public LinkedListNode<WeaklyMonoBase> SelfWeaklies { get => selfWeaklies; }

        protected virtual void Guidance()
        {
            /*Providing < Weakly > Ui Prefab Guidance */
        }

        /// <summary>
        /// The base lifecycle bodies are empty, so overrides need not call them, except OnDestroy.
        /// </summary>
        protected virtual void Awake()
        {
            /*Providing < Weakly > Ui Prefab Awake */
        }

        protected virtual void Start()
        {
            /*Providing < Weakly > Ui Initialize -> First Show */
        }

        protected virtual void OnEnable()
        {
            /*Providing < Weakly > Ui Show */
        }

        protected virtual void OnDisable()
        {
            /*Providing < Weakly > Ui Hide */
        }

        protected virtual void OnDestroy()
        {
            if (selfWeaklies == null)
                return;
            // An override of OnDestroy must call base.OnDestroy, or the destroyed instance stays
            // in the shared list.
            weaklies.Remove(selfWeaklies);
        }

        /// <summary>
        /// Empty, and not called by OnDestroy, so cleanup placed in an override runs only when a
        /// caller invokes Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            /*Providing Disposing Function*/
        }

        public void DebugLog(string message) => Debug.Log(message, this);

        public void DebugLogWarning(string message) => Debug.LogWarning(message, this);

        public void DebugLogError(string message) => Debug.LogError(message, this);

        /// <summary>
        /// Yields the first WeaklyMonoBase that GetComponent finds on each Transform from
        /// GetChildren, skipping children with none; the check is a reference test, not Unity's
        /// destroyed-object test.
        /// </summary>
        public virtual IEnumerator<WeaklyMonoBase> GetEnumerator()
        {
            foreach (var child in GetWeaklyTransform().GetChildren())
            {
                var weaklyMono = child.GetComponent<WeaklyMonoBase>();
                if (weaklyMono is null)
                    continue;
                yield return weaklyMono;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Lazy cache. The Unity == null test treats a destroyed RectTransform as missing, and when
        /// the object has no RectTransform, GetComponent runs again on every call.
        /// </summary>
        public virtual RectTransform GetWeaklyRectTransform() => (rectTransform == null) ? rectTransform = gameObject.GetComponent<RectTransform>() : rectTransform;
    
        public virtual Transform GetWeaklyTransform() => transform;
        
        public virtual GameObject GetWeaklyGameObject() => gameObject;

        public virtual int GetWeaklyIndex() => GetInstanceID();

        public virtual string GetWeaklyName() => name;

        public virtual Vector3 WeaklyPosition
        {
            get => transform.position;
            set => transform.position = value;
        }

        public virtual Quaternion WeaklyRotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// The getter returns the world-space lossyScale, and the setter takes a desired world
        /// scale by multiplying localScale per axis by value.Div(lossyScale). Example: parent scale
        /// 2 and local 1 give lossy 2; setting 4 gives factor 2, local 2, world 4.
        /// </summary>
        public virtual Vector3 WeaklyScale
        {
            get => transform.lossyScale;
            set => transform.localScale = Vector3.Scale(transform.localScale, value.Div(transform.lossyScale));
        }

        /// <summary>
        /// Returns Vector3.zero and ignores writes when the object has no RectTransform.
        /// </summary>
        public virtual Vector3 WeaklyAnchoredPosition3
        {
            get => GetWeaklyRectTransform()?.anchoredPosition3D ?? Vector3.zero;
            set
            {
                if (GetWeaklyRectTransform() == null)
                    return;
                GetWeaklyRectTransform().anchoredPosition3D = value;
            }
        }

        /// <summary>
        /// anchoredPosition is a Vector2, so the getter widens it with z = 0 and the setter drops
        /// z; writing (10, 20, 5) reads back as (10, 20, 0).
        /// </summary>
        public virtual Vector3 WeaklyAnchoredPosition
        {
            get => GetWeaklyRectTransform()?.anchoredPosition ?? Vector3.zero;
            set
            {
                if (GetWeaklyRectTransform() == null)
                    return;
                GetWeaklyRectTransform().anchoredPosition = value;
            }
        }

        /// <summary>
        /// Keeps base behaviour; the same-type == overload calls this Equals after screening nulls.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// True for any non-null reference, even one whose Unity object is destroyed, unlike
        /// Unity's own bool check; the ++ operator's sibling test relies on it.
        /// </summary>
        public static implicit operator bool(WeaklyMonoBase obj)
        {
            return !ReferenceEquals(obj, null);
        }

        /// <summary>
        /// These casts go through the virtual accessors, so subclass overrides apply, and a null
        /// operand throws NullReferenceException.
        /// </summary>
        public static explicit operator int(WeaklyMonoBase obj)
        {
            return obj.GetWeaklyIndex();
        }

        public static explicit operator string(WeaklyMonoBase obj)
        {
            return obj.GetWeaklyName();
        }

        public static explicit operator Vector3(WeaklyMonoBase obj)
        {
            return obj.WeaklyPosition;
        }

        public static explicit operator Quaternion(WeaklyMonoBase obj)
        {
            return obj.WeaklyRotation;
        }

        public static explicit operator Transform(WeaklyMonoBase obj)
        {
            return obj.GetWeaklyTransform();
        }

        public static explicit operator GameObject(WeaklyMonoBase obj)
        {
            return obj.GetWeaklyGameObject();
        }

        public static explicit operator RectTransform(WeaklyMonoBase obj) 
        { 
            return obj.GetWeaklyRectTransform();
        }

        /// <summary>
        /// Both null gives true, exactly one null gives false, and otherwise the result comes from
        /// Equals.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, WeaklyMonoBase rhs)
        {
            if (!CompareNullCheck(lhs, rhs, out bool result))
                return result;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(WeaklyMonoBase lhs, WeaklyMonoBase rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Membership test: true when any element matches rhs under the
        /// WeaklyMonoBase-versus-Transform overload. A null rhs gives false, and a null sequence
        /// throws when enumerated.
        /// </summary>
        public static bool operator ==(IEnumerable<Transform> lhs, WeaklyMonoBase rhs)
        {
            if (ReferenceEquals(rhs, null))
                return false;
            foreach (var e in lhs)
            {
                if (rhs == e)
                    return true;
            }
            return false;
        }

        public static bool operator !=(IEnumerable<Transform> lhs, WeaklyMonoBase rhs)
        {
            return !(lhs == rhs); 
        }

        /// <summary>
        /// Same membership test, matching elements by GameObject.
        /// </summary>
        public static bool operator ==(IEnumerable<GameObject> lhs, WeaklyMonoBase rhs) 
        {
            if (ReferenceEquals(rhs, null))
                return false;
            foreach (var e in lhs)
            {
                if (rhs == e)
                    return true;
            }
            return false;
        }

        public static bool operator !=(IEnumerable<GameObject> lhs, WeaklyMonoBase rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Same membership test, using WeaklyMonoBase equality.
        /// </summary>
        public static bool operator ==(IEnumerable<WeaklyMonoBase> lhs, WeaklyMonoBase rhs)
        {
            if (ReferenceEquals(rhs, null))
                return false;
            foreach (var e in lhs)
            {
                if (rhs == e)
                    return true;
            }
            return false;
        }

        public static bool operator !=(IEnumerable<WeaklyMonoBase> lhs, WeaklyMonoBase rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Same membership test, matching names through GetWeaklyName.
        /// </summary>
        public static bool operator ==(IEnumerable<string> lhs, WeaklyMonoBase rhs)
        {
            if (ReferenceEquals(rhs, null))
                return false;
            foreach (var e in lhs)
            {
                if (rhs == e)
                    return true;
            }
            return false;
        }

        public static bool operator !=(IEnumerable<string> lhs, WeaklyMonoBase rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Same membership test, matching GetWeaklyIndex values.
        /// </summary>
        public static bool operator ==(IEnumerable<int> lhs, WeaklyMonoBase rhs)
        {
            if (ReferenceEquals(rhs, null))
                return false;
            foreach (var e in lhs)
            {
                if (rhs == e)
                    return true;
            }
            return false;
        }

        public static bool operator !=(IEnumerable<int> lhs, WeaklyMonoBase rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Iterator: nothing runs until the result is enumerated, and later changes to lhs show in
        /// it. A null rhs throws only when enumeration reaches the appended Transform.
        /// </summary>
        public static IEnumerable<Transform> operator +(IEnumerable<Transform> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
                yield return e;
            yield return rhs.GetWeaklyTransform();
        }

        /// <summary>
        /// Drops every element equal to rhs, not just the first. With a null rhs, non-null elements
        /// are kept and null elements are dropped, because CompareNullCheck treats two nulls as
        /// equal.
        /// </summary>
        public static IEnumerable<Transform> operator -(IEnumerable<Transform> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
            {
                if (rhs != e)
                    yield return e;
            }
        }

        public static IEnumerable<GameObject> operator +(IEnumerable<GameObject> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
                yield return e;
            yield return rhs.GetWeaklyGameObject();
        }

        public static IEnumerable<GameObject> operator -(IEnumerable<GameObject> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
            {
                if (rhs != e)
                    yield return e;
            }
        }

        public static IEnumerable<WeaklyMonoBase> operator +(IEnumerable<WeaklyMonoBase> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
                yield return e;
            // Unlike the other + operators, a null rhs is yielded as a null element instead of
            // throwing.
            yield return rhs;
        }

        public static IEnumerable<WeaklyMonoBase> operator -(IEnumerable<WeaklyMonoBase> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
            {
                if (rhs != e)
                    yield return e;
            }
        }

        public static IEnumerable<string> operator +(IEnumerable<string> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
                yield return e;
            yield return rhs.GetWeaklyName();
        }

        /// <summary>
        /// The comparison calls GetWeaklyName on rhs, so a null rhs throws once enumeration starts
        /// on a non-empty sequence.
        /// </summary>
        public static IEnumerable<string> operator -(IEnumerable<string> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
            {
                if (rhs != e)
                    yield return e;
            }
        }

        public static IEnumerable<int> operator +(IEnumerable<int> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
                yield return e;
            yield return rhs.GetWeaklyIndex();
        }

        /// <summary>
        /// The comparison calls GetWeaklyIndex on rhs, so a null rhs throws once enumeration starts
        /// on a non-empty sequence.
        /// </summary>
        public static IEnumerable<int> operator -(IEnumerable<int> lhs, WeaklyMonoBase rhs)
        {
            foreach (var e in lhs)
            {
                if (rhs != e)
                    yield return e;
            }
        }

        /// <summary>
        /// Matches by component type, not identity: true when lhs's GameObject has any component of
        /// rhs's runtime type. Example: an Image on another object equals lhs if lhs's object also
        /// has an Image. Arguments typed as Transform bind to the more specific overload below.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, Component rhs)
        {
            if (!CompareNullCheck(lhs, rhs, out bool result))
                return result;
            return lhs.GetComponent(rhs.GetType()) != null;
        }

        public static bool operator !=(WeaklyMonoBase lhs, Component rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Compares lhs's transform with rhs using Unity's Object equality; the ++ and -- sibling
        /// walks use the reversed overload.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, Transform rhs)
        {
            if (!CompareNullCheck(lhs, rhs, out bool result))
                return result;
            return lhs.GetWeaklyTransform() == rhs;
        }

        public static bool operator !=(WeaklyMonoBase lhs, Transform rhs)
        {
            return !(lhs == rhs);
        }

        public static bool operator ==(Transform lhs, WeaklyMonoBase rhs)
        {
            if (!CompareNullCheck(lhs, rhs, out bool result))
                return result;
            return rhs.GetWeaklyTransform() == lhs;
        }

        public static bool operator !=(Transform lhs, WeaklyMonoBase rhs)
        {
            return !(rhs == lhs);
        }

        public static bool operator ==(WeaklyMonoBase lhs, GameObject rhs)
        {
            if (!CompareNullCheck(lhs, rhs, out bool result))
                return result;
            return lhs.GetWeaklyGameObject() == rhs;
        }

        public static bool operator !=(WeaklyMonoBase lhs, GameObject rhs)
        {
            return !(lhs == rhs);
        }

        public static bool operator ==(GameObject lhs, WeaklyMonoBase rhs)
        {
            if (!CompareNullCheck(lhs, rhs, out bool result))
                return result;
            return rhs.GetWeaklyGameObject() == lhs;
        }

        public static bool operator !=(GameObject lhs, WeaklyMonoBase rhs)
        {
            return !(rhs == lhs);
        }

        /// <summary>
        /// Mutates the GameObject in place and returns the same instance. When EnumGreater reports
        /// HideInHierarchy, the flags pass through ResetEnum, otherwise through SetEnum.
        /// </summary>
        public static WeaklyMonoBase operator ~(WeaklyMonoBase lhs) 
        { 
            if (ReferenceEquals(lhs, null)) 
                return null;
            if (lhs.gameObject.hideFlags.EnumGreater(HideFlags.HideInHierarchy))
                lhs.gameObject.hideFlags = lhs.gameObject.hideFlags.ResetEnum(HideFlags.HideInHierarchy);
            else
                lhs.gameObject.hideFlags = lhs.gameObject.hideFlags.SetEnum(HideFlags.HideInHierarchy);
            return lhs;
        }

        /// <summary>
        /// Flips activeSelf and returns the same instance. Because this overload returns
        /// WeaklyMonoBase, writing if (!obj) runs it, changing the active state, and then tests the
        /// result through the implicit bool, so any non-null obj gives true.
        /// </summary>
        public static WeaklyMonoBase operator !(WeaklyMonoBase lhs)
        {
            if (ReferenceEquals(lhs, null))
                return null;
            if (lhs.gameObject.activeSelf)
                lhs.gameObject.SetActive(false);
            else
                lhs.gameObject.SetActive(true);
            return lhs;
        }

        /// <summary>
        /// Walks the parent's children in order and returns the first WeaklyMonoBase after lhs,
        /// skipping siblings without one, or null. A root object has no parent and throws here.
        /// Written as x++, C# assigns the result back, so x becomes the next sibling or null.
        /// </summary>
        public static WeaklyMonoBase operator ++(WeaklyMonoBase lhs)
        {
            if (ReferenceEquals(lhs, null))
                return null;
            bool passedSelf = false;
            foreach (Transform sibling in lhs.transform.parent.GetChildren())
            {
                if (passedSelf)
                {
                    var next = sibling.GetComponent<WeaklyMonoBase>();
                    if (next)
                        return next;
                }
                // The flag is set after the check, so lhs itself is never returned.
                if (sibling == lhs)
                    passedSelf = true;
            }
            return null;
        }

        /// <summary>
        /// Returns the lookup result of the sibling directly before lhs; unlike ++, a sibling
        /// without a WeaklyMonoBase is not skipped and gives null. Example: children A (has one), B
        /// (none), C: --C is null while ++A is C. The first child also gives null.
        /// </summary>
        public static WeaklyMonoBase operator --(WeaklyMonoBase lhs)
        {
            if (ReferenceEquals(lhs, null))
                return null;
            WeaklyMonoBase previous = null;
            foreach (Transform sibling in lhs.transform.parent.GetChildren())
            {
                if (sibling == lhs)
                    return previous;
                previous = sibling.GetComponent<WeaklyMonoBase>();
            }
            return null;
        }

        /// <summary>
        /// Ordinal string comparison of the name; a null lhs throws.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, string rhs) 
        { 
            return lhs.GetWeaklyName() == rhs;  
        }

        public static bool operator !=(WeaklyMonoBase lhs, string rhs)
        {
            return !(lhs == rhs);       
        }

        /// <summary>
        /// Compares against the instance ID unless a subclass overrides GetWeaklyIndex; a null lhs
        /// throws.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, int rhs)
        {
            return lhs.GetWeaklyIndex() == rhs;  
        }

        public static bool operator !=(WeaklyMonoBase lhs, int rhs)
        {
            return !(lhs == rhs);       
        }

        /// <summary>
        /// Unity's Vector3 == is approximate, true when the world positions lie within about 1e-5
        /// of each other.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, Vector3 rhs) 
        {  
            return lhs.WeaklyPosition == rhs;   
        }

        public static bool operator !=(WeaklyMonoBase lhs, Vector3 rhs)
        {
            return !(lhs == rhs);       
        }

        /// <summary>
        /// Unity's Quaternion == is an approximate dot-product test, so nearly equal rotations
        /// compare equal.
        /// </summary>
        public static bool operator ==(WeaklyMonoBase lhs, Quaternion rhs)
        {
            return lhs.WeaklyRotation == rhs;
        }

        public static bool operator !=(WeaklyMonoBase lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }
    }
}
