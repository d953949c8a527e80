// Stand-in for the Unity engine's Renderer, MeshRenderer, TrailRenderer and ParticleRenderer (UnityEngine), written for this game's scripts.
// Plain holders: enabled and materials. A renderer makes its own copy of a material on first `.material` access.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                Material[] a = (Material[])m_Materials.Clone();
                if (a.Length == 0) a = new Material[1];
                a[0] = value;
                m_Materials = a;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                Material[] a = (Material[])m_Materials.Clone();
                a[0] = Own(a[0]);
                m_Materials = a;
                return a[0];
            }
            set
            {
                sharedMaterial = value;
                if (value != null) value.m_Owner = this;
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] a = (Material[])m_Materials.Clone();
                for (int i = 0; i < a.Length; i++) if (a[i] != null) a[i] = Own(a[i]);
                m_Materials = a;
                return (Material[])a.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (Material m in m_Materials) if (m != null) m.m_Owner = this;
            }
        }

        Material Own(Material m)
        {
            if ((object)m.m_Owner == this) return m;
            Material inst = new Material(m) { name = m.name + " (Instance)" };
            inst.m_Owner = this;
            return inst;
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>
    /// Adds nothing to Renderer in this stub, while Unity's TrailRenderer also carries trail
    /// settings such as time and start and end widths.
    /// </summary>
    public class TrailRenderer : Renderer { }

    public class ParticleRenderer : Renderer { }
}
