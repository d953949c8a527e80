// Stand-in for the Unity engine's physics colliders: Collider, BoxCollider, SphereCollider, CapsuleCollider and
// MeshCollider (UnityEngine), written for this game's scripts. Each shape gives Physics its world bounds, a ray test,
// a closest-point test and, when it moves with a body, a set of spheres that stand for it in contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A world-space sphere standing for part of a moving collider.
    internal struct Sph
    {
        public Vector3 c; public float r;
        public Sph(Vector3 c, float r) { this.c = c; this.r = r; }
    }

    public class Collider : Component
    {
        bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // ---- used by Physics ----
        internal Vector3 m_min, m_max;   // world bounds
        internal int m_stamp = -1, m_visit;
        internal Rigidbody m_body;       // attached body during a step

        internal virtual void UpdateWorld() { m_min = m_max = transform.position; }
        internal virtual void Samples(List<Sph> list) { }
        // Closest surface point to c, outward normal there and signed distance (negative inside).
        internal virtual bool Closest(Vector3 c, out Vector3 p, out Vector3 n, out float sd) { p = n = Vector3.zero; sd = 0f; return false; }
        // Entry of a ray (unit direction) into the shape grown by r; rays starting inside do not hit.
        internal virtual bool Ray(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n) { t = 0f; n = Vector3.zero; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 m_c, m_h;
        Quaternion m_rot = Quaternion.identity;

        internal override void UpdateWorld()
        {
            Transform t = transform;
            m_c = t.TransformPoint(center);
            m_rot = t.rotation;
            m_h = Geo.Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f;
            Vector3 e = Geo.Extent(m_rot, m_h);
            m_min = m_c - e; m_max = m_c + e;
        }

        /// <summary>
        /// A moving box makes contacts through spheres rather than Unity's exact box shape, so its
        /// edges and corners act rounded. Each sphere has a radius of half the smallest
        /// half-extent, at least 0.01, and there are one to four along each axis, with inner ones
        /// skipped. For example, half-extents of 1, 0.5 and 0.5 give r = 0.25 and a 4×3×3 grid,
        /// which leaves 34 spheres once the 2 inner ones are skipped.
        /// </summary>
        internal override void Samples(List<Sph> list)
        {
            float r = Math.Max(Math.Min(m_h.x, Math.Min(m_h.y, m_h.z)) * 0.5f, 0.01f);
            int nx = Count(m_h.x, r), ny = Count(m_h.y, r), nz = Count(m_h.z, r);
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                    for (int k = 0; k < nz; k++)
                    {
                        bool inner = (nx == 1 || (i > 0 && i < nx - 1)) && (ny == 1 || (j > 0 && j < ny - 1)) && (nz == 1 || (k > 0 && k < nz - 1));
                        if (inner && nx * ny * nz > 1) continue;
                        var l = new Vector3(Off(i, nx, m_h.x - r), Off(j, ny, m_h.y - r), Off(k, nz, m_h.z - r));
                        list.Add(new Sph(m_c + m_rot * l, r));
                    }
        }
        static int Count(float h, float r) => h - r < 1e-4f ? 1 : Math.Min(4, Math.Max(2, (int)Math.Ceiling(2f * (h - r) / r) + 1));
        static float Off(int i, int n, float e) => n == 1 ? 0f : -e + 2f * e * i / (n - 1);

        internal override bool Closest(Vector3 c, out Vector3 p, out Vector3 n, out float sd)
        {
            Vector3 l = Quaternion.Inverse(m_rot) * (c - m_c);
            Vector3 q = new Vector3(Mathf.Clamp(l.x, -m_h.x, m_h.x), Mathf.Clamp(l.y, -m_h.y, m_h.y), Mathf.Clamp(l.z, -m_h.z, m_h.z));
            if (Math.Abs(l.x) > m_h.x || Math.Abs(l.y) > m_h.y || Math.Abs(l.z) > m_h.z)
            {
                p = m_c + m_rot * q;
                Vector3 d = c - p;
                sd = d.magnitude;
                n = sd > 1e-6f ? d / sd : m_rot * Vector3.up;
                return true;
            }
            // Inside: out through the nearest face.
            float bx = m_h.x - Math.Abs(l.x), by = m_h.y - Math.Abs(l.y), bz = m_h.z - Math.Abs(l.z);
            Vector3 ln;
            float b;
            if (bx <= by && bx <= bz) { ln = new Vector3(l.x >= 0 ? 1f : -1f, 0f, 0f); b = bx; }
            else if (by <= bz) { ln = new Vector3(0f, l.y >= 0 ? 1f : -1f, 0f); b = by; }
            else { ln = new Vector3(0f, 0f, l.z >= 0 ? 1f : -1f); b = bz; }
            n = m_rot * ln;
            p = c + n * b;
            sd = -b;
            return true;
        }

        internal override bool Ray(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n)
        {
            Quaternion inv = Quaternion.Inverse(m_rot);
            bool hit = Geo.RaySlab(inv * (o - m_c), inv * d, -m_h - Vector3.one * r, m_h + Vector3.one * r, max, out t, out Vector3 ln);
            n = m_rot * ln;
            return hit;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        Vector3 m_c;
        float m_r;

        internal override void UpdateWorld()
        {
            Transform t = transform;
            Vector3 s = Geo.Abs(t.lossyScale);
            m_c = t.TransformPoint(center);
            m_r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
            m_min = m_c - Vector3.one * m_r; m_max = m_c + Vector3.one * m_r;
        }
        internal override void Samples(List<Sph> list) => list.Add(new Sph(m_c, m_r));
        internal override bool Closest(Vector3 c, out Vector3 p, out Vector3 n, out float sd) => Geo.SphereClosest(m_c, m_r, c, out p, out n, out sd);
        internal override bool Ray(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n) => Geo.RaySphere(o, d, m_c, m_r + r, max, out t, out n);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;   // 0 X, 1 Y, 2 Z

        Vector3 m_p0, m_p1;
        float m_r;

        internal override void UpdateWorld()
        {
            Transform t = transform;
            Vector3 s = Geo.Abs(t.lossyScale);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float sa = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            float so = direction == 0 ? Math.Max(s.y, s.z) : direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z);
            m_r = radius * so;
            float half = Math.Max(0f, height * sa * 0.5f - m_r);
            Vector3 c = t.TransformPoint(center), a = t.rotation * axis;
            m_p0 = c - a * half; m_p1 = c + a * half;
            m_min = Vector3.Min(m_p0, m_p1) - Vector3.one * m_r; m_max = Vector3.Max(m_p0, m_p1) + Vector3.one * m_r;
        }

        /// <summary>
        /// A moving capsule makes contacts through one to six spheres spaced along its segment, so
        /// its side dips inward between them, unlike Unity's smooth capsule.
        /// </summary>
        internal override void Samples(List<Sph> list)
        {
            float len = (m_p1 - m_p0).magnitude;
            int n = len < 1e-4f ? 1 : Math.Min(6, Math.Max(2, (int)Math.Ceiling(len / Math.Max(m_r, 1e-3f)) + 1));
            for (int i = 0; i < n; i++) list.Add(new Sph(n == 1 ? m_p0 : Vector3.Lerp(m_p0, m_p1, i / (float)(n - 1)), m_r));
        }

        internal override bool Closest(Vector3 c, out Vector3 p, out Vector3 n, out float sd) =>
            Geo.SphereClosest(Geo.ClosestOnSegment(m_p0, m_p1, c), m_r, c, out p, out n, out sd);

        internal override bool Ray(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n)
        {
            float R = m_r + r;
            t = max; n = Vector3.zero;
            bool hit = false;
            if (Geo.RaySphere(o, d, m_p0, R, t, out float t0, out Vector3 n0)) { t = t0; n = n0; hit = true; }
            if (Geo.RaySphere(o, d, m_p1, R, t, out float t1, out Vector3 n1)) { t = t1; n = n1; hit = true; }
            Vector3 ax = m_p1 - m_p0;
            float L = ax.magnitude;
            if (L > 1e-6f)
            {
                ax /= L;
                Vector3 m = o - m_p0;
                Vector3 dp = d - ax * Vector3.Dot(d, ax), mp = m - ax * Vector3.Dot(m, ax);
                float A = Vector3.Dot(dp, dp), B = 2f * Vector3.Dot(mp, dp), C = Vector3.Dot(mp, mp) - R * R;
                float disc = B * B - 4f * A * C;
                if (C > 0f && A > 1e-9f && disc >= 0f)
                {
                    float tc = (-B - (float)Math.Sqrt(disc)) / (2f * A);
                    float s = Vector3.Dot(m + d * tc, ax);
                    if (tc >= 0f && tc < t && s >= 0f && s <= L)
                    {
                        t = tc;
                        n = (o + d * tc - (m_p0 + ax * s)).normalized;
                        hit = true;
                    }
                }
            }
            // Rays starting inside the capsule do not hit.
            if (hit && (Geo.ClosestOnSegment(m_p0, m_p1, o) - o).sqrMagnitude < R * R) hit = false;
            return hit;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_mesh;
        // The mesh is read when the collider first needs it after sharedMesh is set, as Unity bakes it on assignment.
        public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; data.dirty = true; } }

        internal sealed class Data
        {
            public bool dirty = true, placed;
            public Mesh src;
            public Vector3[] lv = new Vector3[0], wv = new Vector3[0], tmin = new Vector3[0], tmax = new Vector3[0], tn = new Vector3[0];
            public int[] tri = new int[0];
            public Vector3 pos, scale;
            public Quaternion rot;
        }
        internal readonly Data data = new Data();

        internal override void UpdateWorld()
        {
            Transform t = transform;
            Mesh src = (object)m_mesh != null ? m_mesh : GetComponent<MeshFilter>()?.sharedMesh;
            if (data.dirty || !ReferenceEquals(src, data.src))
            {
                data.dirty = false; data.src = src; data.placed = false;
                data.lv = src != null ? src.vertices : new Vector3[0];
                data.tri = src != null ? src.triangles : new int[0];
            }
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            if (!data.placed || !pos.Equals(data.pos) || !rot.Equals(data.rot) || !scale.Equals(data.scale))
            {
                data.placed = true; data.pos = pos; data.rot = rot; data.scale = scale;
                var wv = new Vector3[data.lv.Length];
                for (int i = 0; i < wv.Length; i++) wv[i] = pos + rot * Vector3.Scale(scale, data.lv[i]);
                int nt = data.tri.Length / 3;
                var tmin = new Vector3[nt]; var tmax = new Vector3[nt]; var tn = new Vector3[nt];
                Vector3 bmin = pos, bmax = pos;
                for (int i = 0; i < nt; i++)
                {
                    Vector3 a = wv[data.tri[3 * i]], b = wv[data.tri[3 * i + 1]], c = wv[data.tri[3 * i + 2]];
                    tmin[i] = Vector3.Min(a, Vector3.Min(b, c)); tmax[i] = Vector3.Max(a, Vector3.Max(b, c));
                    tn[i] = Vector3.Cross(b - a, c - a).normalized;
                    if (i == 0) { bmin = tmin[i]; bmax = tmax[i]; }
                    else { bmin = Vector3.Min(bmin, tmin[i]); bmax = Vector3.Max(bmax, tmax[i]); }
                }
                data.wv = wv; data.tmin = tmin; data.tmax = tmax; data.tn = tn;
                m_min = bmin; m_max = bmax;
            }
        }

        internal override bool Ray(Vector3 o, Vector3 d, float max, float r, out float t, out Vector3 n)
        {
            // A cast with radius r tests only the mesh's world bounds grown by r, not its
            // triangles, so it can hit empty space inside those bounds and returns an axis-aligned
            // normal. Unity instead sweeps the sphere against the actual triangles.
            if (r > 0f) return Geo.RaySlab(o - (m_min + m_max) * 0.5f, d, (m_min - m_max) * 0.5f - Vector3.one * r, (m_max - m_min) * 0.5f + Vector3.one * r, max, out t, out n);
            t = max; n = Vector3.zero;
            bool hit = false;
            Vector3 end = o + d * (float.IsInfinity(max) ? 1e7f : max);
            Vector3 smin = Vector3.Min(o, end), smax = Vector3.Max(o, end);
            int nt = data.tmin.Length;
            for (int i = 0; i < nt; i++)
            {
                if (!Geo.Overlap(smin, smax, data.tmin[i], data.tmax[i])) continue;
                Vector3 a = data.wv[data.tri[3 * i]], b = data.wv[data.tri[3 * i + 1]], c = data.wv[data.tri[3 * i + 2]];
                // Triangles are hit from either side here, and the normal is flipped to face the
                // ray. Unity's ray queries skip back faces of a mesh collider unless
                // Physics.queriesHitBackfaces is set.
                if (Geo.RayTriangle(o, d, a, b, c, out float ti) && ti < t)
                {
                    t = ti; hit = true;
                    n = Vector3.Dot(data.tn[i], d) > 0f ? -data.tn[i] : data.tn[i];
                }
            }
            return hit;
        }

        // Deepest contact of a sphere (now at c, at pc before this step's motion) with the triangles.
        // Triangles whose bounds meet a box (candidates for SphereContact).
        internal void Near(Vector3 min, Vector3 max, List<int> list)
        {
            list.Clear();
            int nt = data.tmin.Length;
            for (int i = 0; i < nt; i++) if (Geo.Overlap(min, max, data.tmin[i], data.tmax[i])) list.Add(i);
        }

        internal bool SphereContact(Vector3 c, Vector3 pc, float r, List<int> near, out Vector3 p, out Vector3 n, out float depth)
        {
            p = n = Vector3.zero; depth = 0f;
            bool found = false;
            Vector3 mv = c - pc;
            float ml = mv.magnitude;
            bool sweep = ml > r * 0.5f;
            Vector3 smin = Vector3.Min(c, pc) - Vector3.one * r, smax = Vector3.Max(c, pc) + Vector3.one * r;
            foreach (int i in near)
            {
                if (!Geo.Overlap(smin, smax, data.tmin[i], data.tmax[i])) continue;
                Vector3 a = data.wv[data.tri[3 * i]], b = data.wv[data.tri[3 * i + 1]], cc = data.wv[data.tri[3 * i + 2]];
                Vector3 tn = data.tn[i];
                if (sweep && Geo.RayTriangle(pc, mv / ml, a, b, cc, out float ts) && ts <= ml)
                {
                    Vector3 hp = pc + mv / ml * ts;
                    Vector3 fn = Vector3.Dot(tn, pc - hp) >= 0f ? tn : -tn;
                    float dd = r + Vector3.Dot(hp - c, fn);
                    if (dd > depth) { depth = dd; p = hp; n = fn; found = true; }
                    continue;
                }
                Vector3 q = Geo.ClosestOnTriangle(c, a, b, cc);
                Vector3 v = c - q;
                float dist = v.magnitude;
                if (dist < r)
                {
                    Vector3 fn = dist > 1e-5f ? v / dist : (Vector3.Dot(tn, pc - q) >= 0f ? tn : -tn);
                    if (r - dist > depth) { depth = r - dist; p = q; n = fn; found = true; }
                }
            }
            return found;
        }
    }

    // Small geometry helpers for the physics stand-in.
    internal static class Geo
    {
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        internal static Vector3 Extent(Quaternion q, Vector3 h)
        {
            Vector3 ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward;
            return new Vector3(Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                               Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                               Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
        }

        internal static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax) =>
            amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;

        // Ray against an axis-aligned box (in the box's frame); the origin must be outside.
        internal static bool RaySlab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT, out float t, out Vector3 n)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            n = Vector3.zero; t = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], lo = min[i], hi = max[i];
                if (Math.Abs(di) < 1e-12f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                float s = -1f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
                if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[i] = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f || tmin > maxT) return false;
            t = tmin;
            return true;
        }

        // Ray against an axis-aligned box, origin allowed inside (broad phase).
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT)
        {
            float tmin = 0f, tmax = maxT;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-12f) { if (oi < min[i] || oi > max[i]) return false; continue; }
                float t1 = (min[i] - oi) / di, t2 = (max[i] - oi) / di;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            return true;
        }

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float R, float maxT, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - R * R;
            if (cc <= 0f || b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxT) return false;
            n = (m + d * t) / R;
            return true;
        }

        // Double-sided ray/triangle (Möller–Trumbore); t >= 0.
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        internal static bool SphereClosest(Vector3 center, float R, Vector3 c, out Vector3 p, out Vector3 n, out float sd)
        {
            Vector3 d = c - center;
            float len = d.magnitude;
            n = len > 1e-6f ? d / len : Vector3.up;
            p = center + n * R;
            sd = len - R;
            return true;
        }

        // Closest point on a triangle (Ericson, Real-Time Collision Detection 5.1.5).
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }
    }
}
