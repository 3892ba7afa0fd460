// Stand-in for the Unity engine (no Unity here): Transform (hierarchy, local and world space, matrices).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();

        protected internal Transform() { }
        internal void CopyFrom(Transform other)
        {
            m_LocalPosition = other.m_LocalPosition; m_LocalRotation = other.m_LocalRotation; m_LocalScale = other.m_LocalScale;
            m_Parent = other.m_Parent; m_Children = other.m_Children;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(other)] = this;
            foreach (var c in m_Children) c.m_Parent = this;
        }
        internal override void ResetCopy() => m_Children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        /// <summary>
        /// This is read-only in this stub, unlike Unity's localRotation, which also has a setter.
        /// Here, rotations can only be changed through rotation.
        /// </summary>
        public Quaternion localRotation => m_LocalRotation;
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => m_Parent is null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => m_LocalPosition = m_Parent is null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent is null ? local : m_Parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // No check stops a transform from becoming a child of itself or of one of its
            // descendants, whereas Unity refuses such a parent.
            if (newParent == m_Parent) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            gameObject.ChangeActivation(() =>
            {
                var scene = root.gameObject.m_Scene;
                if (m_Parent != null) m_Parent.m_Children.Remove(this);
                else gameObject.m_Scene?.roots.Remove(gameObject);
                m_Parent = newParent;
                if (newParent != null) { newParent.m_Children.Add(this); gameObject.m_Scene = null; }
                else { gameObject.m_Scene = null; gameObject.MoveToScene(scene ?? SceneManagement.SceneManager.ActiveSceneData); }
            });
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = newParent?.lossyScale ?? Vector3.one;
                m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
        }
        public void SetSiblingIndex(int index)
        {
            var list = m_Parent?.m_Children;
            if (list == null) { var roots = gameObject.m_Scene.roots; roots.Remove(gameObject); roots.Insert(System.Math.Clamp(index, 0, roots.Count), gameObject); return; }
            list.Remove(this);
            list.Insert(System.Math.Clamp(index, 0, list.Count), this);
        }
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_Children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();
        internal IEnumerable<Transform> SelfAndDescendants() { yield return this; foreach (var c in m_Children.ToArray()) foreach (var d in c.SelfAndDescendants()) yield return d; }
    }
}
