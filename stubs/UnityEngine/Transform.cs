// Stand-in for the Unity engine's Transform (UnityEngine), written for this game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        // ---- hierarchy ----
        public Transform parent
        {
            get => m_parent;
            set
            {
                if (ReferenceEquals(value, m_parent)) return;
                for (var p = value; p is not null; p = p.m_parent) if (ReferenceEquals(p, this)) return;
                Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
                if (m_parent != null) EngineHost.RemoveRef(m_parent.m_children, this);
                m_parent = value;
                value?.m_children.Add(this);
                position = pos; rotation = rot;
                if (value == null) m_localScale = scale;
                else { Vector3 ps = value.lossyScale; m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z)); }
            }
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int GetChildCount() => m_children.Count;
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (var part in name.Split('/'))
            {
                Transform found = null;
                foreach (var c in t.m_children) if (!c.gameObject.m_destroyed && c.gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        public Transform FindChild(string name) => Find(name);

        // ---- local / world pose ----
        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the scales axis by axis and ignores every rotation. Unity derives lossyScale
        /// from the world matrix, so a rotated child under a non-uniformly scaled parent gets a
        /// different value there. The parent setter's kept local scale inherits this difference.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? m : m_parent.localToWorldMatrix * m;
            }
        }

        // ---- conversions ----
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(m_localRotation) * (v - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        // ---- moves ----
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        /// <summary>
        /// The world up must always be passed here, while Unity also has LookAt overloads that
        /// default it to Vector3.up.
        /// </summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }
}
