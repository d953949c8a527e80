// Stand-in for the Unity engine's Mesh, MeshFilter, CombineInstance and PrimitiveType (UnityEngine),
// written for this game's scripts. Meshes hold their arrays; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Plane = 4 }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0];
        Vector2[] m_Uv2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]>();
        internal MeshFilter m_Owner;   // the filter that made this copy through MeshFilter.mesh

        // Arrays are copied in and out, as Unity does.
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = Copy(value); }
        public Vector2[] uv2 { get => (Vector2[])m_Uv2.Clone(); set => m_Uv2 = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }

        static T[] Copy<T>(T[] a) => a != null ? (T[])a.Clone() : new T[0];

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        // All sub-meshes' triangles; setting gives a single sub-mesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] t in m_SubMeshes) all.AddRange(t);
                return all.ToArray();
            }
            // Unity refuses, with an error, a triangle array whose length is not a multiple of 3
            // or whose indices reach past the vertex count, while this stub stores any array as
            // given.
            set { m_SubMeshes.Clear(); m_SubMeshes.Add(Copy(value)); }
        }

        /// <summary>
        /// An index outside the sub-meshes gives an empty array here with no message, where Unity
        /// also logs an error.
        /// </summary>
        public int[] GetTriangles(int submesh) => submesh >= 0 && submesh < m_SubMeshes.Count ? (int[])m_SubMeshes[submesh].Clone() : new int[0];

        // Sub-meshes are kept as triangle lists, so there is never a strip: an empty array, as Unity gives for lists.
        public int[] GetTriangleStrip(int submesh) => new int[0];

        public void SetTriangles(int[] triangles, int submesh)
        {
            // Unity refuses a sub-mesh index at or past subMeshCount, while this stub grows the
            // count to fit it. For example, SetTriangles(t, 2) on an empty mesh leaves sub-meshes
            // 0 and 1 empty.
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = Copy(triangles);
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Colors = new Color[0];
            m_SubMeshes.Clear();
        }

        /// <summary>
        /// This stub keeps no bounds, so it does nothing, where Unity recomputes the mesh's
        /// bounding box from its vertices.
        /// </summary>
        public void RecalculateBounds() { }
        /// <summary>
        /// This does nothing here, where Unity reorders the mesh's vertex and index data for the
        /// graphics card.
        /// </summary>
        public void Optimize() { }

        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] t in m_SubMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tans = new List<Vector4>();
            var uvs = new List<Vector2>(); var uv2s = new List<Vector2>(); var cols = new List<Color>();
            var subs = new List<int[]>(); var merged = new List<int>();
            bool hasN = false, hasT = false, hasUv = false, hasUv2 = false, hasC = false;
            foreach (CombineInstance ci in combine)
                if (ci.mesh != null)
                {
                    hasN |= ci.mesh.m_Normals.Length > 0; hasT |= ci.mesh.m_Tangents.Length > 0;
                    hasUv |= ci.mesh.m_Uv.Length > 0; hasUv2 |= ci.mesh.m_Uv2.Length > 0; hasC |= ci.mesh.m_Colors.Length > 0;
                }
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int baseIndex = verts.Count, n = m.m_Vertices.Length;
                for (int i = 0; i < n; i++)
                {
                    Vector3 v = m.m_Vertices[i];
                    verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                    if (hasN)
                    {
                        Vector3 nv = i < m.m_Normals.Length ? m.m_Normals[i] : Vector3.zero;
                        norms.Add(useMatrices ? ci.transform.MultiplyVector(nv).normalized : nv);
                    }
                    if (hasT)
                    {
                        Vector4 t = i < m.m_Tangents.Length ? m.m_Tangents[i] : Vector4.zero;
                        if (useMatrices) { Vector3 d = ci.transform.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized; t = new Vector4(d.x, d.y, d.z, t.w); }
                        tans.Add(t);
                    }
                    if (hasUv) uvs.Add(i < m.m_Uv.Length ? m.m_Uv[i] : Vector2.zero);
                    if (hasUv2) uv2s.Add(i < m.m_Uv2.Length ? m.m_Uv2[i] : Vector2.zero);
                    if (hasC) cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                }
                int[] src = m.GetTriangles(ci.subMeshIndex);
                int[] tri = new int[src.Length];
                for (int i = 0; i < src.Length; i++) tri[i] = src[i] + baseIndex;
                if (mergeSubMeshes) merged.AddRange(tri); else subs.Add(tri);
            }
            Clear();
            m_Vertices = verts.ToArray(); m_Normals = norms.ToArray(); m_Tangents = tans.ToArray();
            m_Uv = uvs.ToArray(); m_Uv2 = uv2s.ToArray(); m_Colors = cols.ToArray();
            if (mergeSubMeshes) m_SubMeshes.Add(merged.ToArray()); else m_SubMeshes.AddRange(subs);
        }

        // Copy of a mesh (MeshFilter.mesh makes one on first access).
        internal Mesh Duplicate()
        {
            Mesh m = new Mesh
            {
                name = name + " Instance",
                m_Vertices = m_Vertices, m_Normals = m_Normals, m_Tangents = m_Tangents,
                m_Uv = m_Uv, m_Uv2 = m_Uv2, m_Colors = m_Colors
            };
            foreach (int[] t in m_SubMeshes) m.m_SubMeshes.Add(t);
            return m;
        }

        // A tiny placeholder mesh for GameObject.CreatePrimitive: a 10x10 quad facing up for Plane.
        internal static Mesh Primitive(PrimitiveType type)
        {
            Mesh m = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Plane)
            {
                // Unity's built-in Plane has the same 10 by 10 size but an 11 by 11 vertex grid of
                // 200 triangles. Here it is one quad of 4 vertices and 2 triangles.
                m.vertices = new[] { new Vector3(-5f, 0f, -5f), new Vector3(5f, 0f, -5f), new Vector3(-5f, 0f, 5f), new Vector3(5f, 0f, 5f) };
                m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            }
            m.RecalculateNormals();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // The filter's own copy of its shared mesh, made on first access.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && (object)m_Mesh.m_Owner == this) return m_Mesh;
                m_Mesh = m_Mesh != null ? m_Mesh.Duplicate() : new Mesh();
                m_Mesh.m_Owner = this;
                return m_Mesh;
            }
            set { m_Mesh = value; if (value != null) value.m_Owner = this; }
        }
    }
}
