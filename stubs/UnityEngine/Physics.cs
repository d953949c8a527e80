// Stand-in for the Unity engine's physics: Physics (queries and the simulation step), RaycastHit, Collision and
// ContactPoint (UnityEngine), written for this game's scripts. Simple and deterministic, not accurate: enough that a
// car drives, lands, hits and finishes.
// Physics.Step (called by EngineHost after each FixedUpdate pass):
//  1. dynamic bodies get gravity, the forces added since the last step and their ConstantForce; wheels add theirs;
//  2. drag, angular drag (angular speed capped at 7 rad/s as Unity does), then the pose is integrated;
//  3. contacts: each collider on a body stands as a few spheres (Collider.Samples) tested against the exact shape of the
//     other collider (box, sphere, capsule, or mesh triangles; also swept along the step's motion so fast bodies do not
//     pass through walls). Penetration is pushed out and the normal velocity removed (no bounce, friction 0.4);
//     A body held by a Joint is not pushed by contacts (it meets others as a moving wall); its contacts are reported.
//  4. joints hold their bodies; OnCollisionEnter/Stay/Exit and OnTriggerEnter/Stay/Exit are sent to the colliders'
//     and bodies' GameObjects. Collisions need a dynamic body on one side; triggers a body (kinematic too) on one side.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider => m_Collider;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_This, m_Other;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;   // points toward the receiving object
    }

    public class Collision
    {
        internal Rigidbody m_Body;
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        internal Vector3 m_Relative, m_Impulse;

        public Vector3 relativeVelocity => m_Relative;   // the other object's velocity minus this one's, before the hit
        public Rigidbody rigidbody => m_Body;
        public Transform transform => m_Body != null ? m_Body.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => m_Body != null ? m_Body.gameObject : m_Collider != null ? m_Collider.gameObject : null;
        public ContactPoint[] contacts => m_Contacts;
        public Vector3 impactForceSum => m_Impulse;       // total impulse (N·s) this step applied to this object
    }

    public static class Physics
    {
        const int DefaultLayers = -5;   // all but "Ignore Raycast"
        /// <summary>
        /// One friction factor serves every contact here. Unity takes friction from the colliders'
        /// physic materials, whose default is 0.6 for both static and dynamic friction.
        /// </summary>
        const float Friction = 0.4f, MaxAngularSpeed = 7f;

        static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);

        static readonly bool[] s_ignoreLayers = new bool[32 * 32];
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            // There is no range check here. Unity rejects layer numbers outside 0 to 31, while
            // this stub writes whatever slot layer1 * 32 + layer2 gives, or throws past the
            // table's 1024 entries.
            s_ignoreLayers[layer1 * 32 + layer2] = ignore;
            s_ignoreLayers[layer2 * 32 + layer1] = ignore;
        }
        internal static bool LayersCollide(int a, int b) => !s_ignoreLayers[a * 32 + b];
        internal static int CollisionMask(int layer)
        {
            int m = 0;
            for (int i = 0; i < 32; i++) if (!s_ignoreLayers[layer * 32 + i]) m |= 1 << i;
            return m;
        }

        // ================= queries =================
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultLayers) =>
            Query(origin, direction, 0f, distance, layerMask, out hitInfo);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultLayers) =>
            Query(origin, direction, Math.Max(radius, 0f), distance, layerMask, out hitInfo);

        static bool Query(Vector3 o, Vector3 dir, float r, float max, int mask, out RaycastHit hit)
        {
            s_stamp++;
            return Cast(o, dir, r, max, mask, out hit, null, false);
        }

        // Nearest hit of a ray (r = 0) or a swept sphere against live colliders on the mask's layers.
        internal static bool Cast(Vector3 o, Vector3 dir, float r, float max, int mask, out RaycastHit hit, Rigidbody skipBody, bool skipTriggers)
        {
            hit = default;
            float len = dir.magnitude;
            if (len < 1e-9f || max < 0f) return false;
            Vector3 d = dir / len;
            float best = max;
            Collider bestC = null;
            Vector3 bestN = Vector3.zero;
            Vector3 grow = Vector3.one * r;
            foreach (Collider c in Colliders())
            {
                if (!Live(c) || c is WheelCollider || (mask & (1 << c.gameObject.layer)) == 0) continue;
                if (skipTriggers && c.isTrigger) continue;
                Ensure(c);
                if (skipBody != null && ReferenceEquals(c.m_body ?? c.attachedRigidbody, skipBody)) continue;
                if (!Geo.RayBox(o, d, c.m_min - grow, c.m_max + grow, best)) continue;
                if (c.Ray(o, d, best, r, out float t, out Vector3 n) && t <= best && (bestC == null || t < best))
                {
                    best = t; bestC = c; bestN = n;
                }
            }
            if (bestC == null) return false;
            hit.m_Collider = bestC;
            hit.distance = best;
            hit.normal = bestN;
            hit.point = o + d * best - bestN * r;
            return true;
        }

        // ================= collider set =================
        static List<Collider> s_cols = new List<Collider>();
        static int s_colsFrame = -1, s_stamp, s_lastFrame;
        static bool s_colsStale = true;

        static List<Collider> Colliders()
        {
            if (s_colsStale || s_colsFrame != EngineHost.FrameCount)
            {
                s_cols = EngineHost.ActiveComponents<Collider>();
                s_colsFrame = EngineHost.FrameCount;
                s_colsStale = false;
            }
            return s_cols;
        }

        static bool Live(Collider c) => !c.m_destroyed && c.m_gameObject != null && !c.m_gameObject.m_destroyed && c.m_gameObject.m_active && c.enabled;
        static bool Live(Rigidbody b) => b != null && !b.m_destroyed && b.m_gameObject.m_active;

        static void Ensure(Collider c)
        {
            if (c.m_stamp == s_stamp) return;
            c.m_stamp = s_stamp;
            c.UpdateWorld();
        }

        // ================= simulation =================
        sealed class Contact { public Vector3 p, n; public float depth, jn, jt; }
        sealed class Pair
        {
            public Object e1;                     // body or collider on side 1
            public Rigidbody b1, b2;
            public Collider c1, c2;
            public readonly List<ContactPoint> contacts1 = new List<ContactPoint>();   // as seen from side 1
            public Vector3 rel1, imp1;
        }

        static Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();
        static Dictionary<long, Collider[]> s_triggers = new Dictionary<long, Collider[]>();
        static readonly List<Sph> s_tmp = new List<Sph>();
        static readonly List<int> s_near = new List<int>();

        internal static void Step(float dt)
        {
            if (dt <= 0f) return;
            if (EngineHost.FrameCount < s_lastFrame) { s_pairs.Clear(); s_triggers.Clear(); }
            s_lastFrame = EngineHost.FrameCount;
            s_colsStale = true;
            s_stamp++;
            List<Collider> cols = Colliders();
            List<Rigidbody> bodies = EngineHost.ActiveComponents<Rigidbody>();

            foreach (Rigidbody b in bodies) { b.st.colliders.Clear(); b.st.wheels.Clear(); b.st.held = false; }
            List<Joint> joints = EngineHost.ActiveComponents<Joint>();
            foreach (Joint j in joints) { Rigidbody jb = j.GetComponent<Rigidbody>(); if (jb != null) jb.st.held = true; }
            foreach (Collider c in cols)
            {
                Rigidbody b = c.attachedRigidbody;
                c.m_body = Live(b) ? b : null;
                if (c is WheelCollider wc) { wc.m_grounded = false; if (c.m_body != null && Live(c)) c.m_body.st.wheels.Add(wc); }
                else if (c.m_body != null && Live(c) && !c.isTrigger) { Ensure(c); c.m_body.st.colliders.Add(c); }
            }

            // 1. forces
            foreach (Rigidbody b in bodies)
            {
                Transform t = b.transform;
                b.st.prevPos = t.position; b.st.prevRot = t.rotation;
                if (b.isKinematic)
                {
                    b.st.kinVel = b.st.hasLast ? (b.st.prevPos - b.st.lastPos) / dt : Vector3.zero;
                    ClearForces(b);
                    continue;
                }
                b.ComputeInertia();
                Vector3 acc = b.m_accel + (b.useGravity ? s_gravity : Vector3.zero);
                Vector3 torque = b.m_torque;
                ConstantForce cf = b.GetComponent<ConstantForce>();
                if (cf != null && cf.enabled)
                {
                    acc += (cf.force + t.TransformDirection(cf.relativeForce)) / b.mass;
                    torque += cf.torque;
                }
                b.m_velocity += acc * dt + b.m_dv;
                b.m_angularVelocity += b.InvI(torque * dt + b.m_torqueImpulse) + b.m_angAccel * dt + b.m_dw;
                ClearForces(b);
            }
            foreach (Rigidbody b in bodies)
                if (!b.isKinematic && b.st.wheels.Count > 0) WheelCollider.Simulate(b, dt);

            // 2. integrate
            foreach (Rigidbody b in bodies)
            {
                if (b.isKinematic) continue;
                // Bodies never sleep here, and every dynamic body is integrated each step. Unity
                // stops simulating a body whose motion stays below its sleep threshold until
                // something wakes it.
                b.m_velocity *= Mathf.Clamp01(1f - b.drag * dt);
                b.m_angularVelocity *= Mathf.Clamp01(1f - b.angularDrag * dt);
                if (b.freezeRotation) b.m_angularVelocity = Vector3.zero;
                if (b.m_angularVelocity.sqrMagnitude > MaxAngularSpeed * MaxAngularSpeed) b.m_angularVelocity = b.m_angularVelocity.normalized * MaxAngularSpeed;
                Transform t = b.transform;
                Vector3 com = t.TransformPoint(b.centerOfMass) + b.m_velocity * dt;
                float w = b.m_angularVelocity.magnitude;
                if (w > 1e-9f) t.rotation = Quaternion.Normalize(Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, b.m_angularVelocity / w) * t.rotation);
                t.position = com - (t.TransformPoint(b.centerOfMass) - t.position);
            }
            s_stamp++;

            // 3. contacts and triggers
            var moving = new List<Collider>();
            var still = new List<Collider>();
            foreach (Collider c in cols)
            {
                if (!Live(c) || c is WheelCollider) continue;
                Ensure(c);
                (c.m_body != null ? moving : still).Add(c);
            }
            var pairs = new Dictionary<long, Pair>();
            var triggers = new Dictionary<long, Collider[]>();
            // Colliders without a body go in a grid of cells on x/z; very large ones are tested against everything.
            var grid = new Dictionary<long, List<Collider>>();
            var big = new List<Collider>();
            foreach (Collider c in still)
            {
                Cells(c.m_min, c.m_max, out int x0, out int z0, out int x1, out int z1);
                if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 64) { big.Add(c); continue; }
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        long k = ((long)x << 32) ^ (uint)z;
                        if (!grid.TryGetValue(k, out var l)) grid[k] = l = new List<Collider>();
                        l.Add(c);
                    }
            }
            Vector3 margin = Vector3.one * 0.1f;
            for (int i = 0; i < moving.Count; i++)
            {
                Collider a = moving[i];
                for (int j = i + 1; j < moving.Count; j++)
                    if (!ReferenceEquals(a.m_body, moving[j].m_body)) Test(a, moving[j], pairs, triggers);
                foreach (Collider b in big) Test(a, b, pairs, triggers);
                Vector3 back = a.m_body.isKinematic ? Vector3.zero : a.m_body.st.prevPos - a.m_body.transform.position;
                Cells(Vector3.Min(a.m_min, a.m_min + back) - margin, Vector3.Max(a.m_max, a.m_max + back) + margin, out int x0, out int z0, out int x1, out int z1);
                int visit = ++s_visit;
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        if (grid.TryGetValue(((long)x << 32) ^ (uint)z, out var l))
                            foreach (Collider b in l)
                            {
                                if (b.m_visit == visit) continue;
                                b.m_visit = visit;
                                Test(a, b, pairs, triggers);
                            }
            }

            // 4. joints, kinematic history, messages
            foreach (Joint j in joints) j.Solve();
            foreach (Rigidbody b in bodies) { b.st.lastPos = b.transform.position; b.st.hasLast = true; }

            var oldPairs = s_pairs; s_pairs = pairs;
            var oldTriggers = s_triggers; s_triggers = triggers;
            foreach (var kv in pairs) SendCollision(kv.Value, oldPairs.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter", false);
            var present = new HashSet<Collider>(moving, ReferenceEqualityComparer.Instance);
            present.UnionWith(still);
            foreach (var kv in oldPairs)
                if (!pairs.ContainsKey(kv.Key) && present.Contains(kv.Value.c1) && present.Contains(kv.Value.c2)) SendCollision(kv.Value, "OnCollisionExit", true);
            foreach (var kv in triggers) SendTrigger(kv.Value, oldTriggers.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var kv in oldTriggers)
                if (!triggers.ContainsKey(kv.Key) && present.Contains(kv.Value[0]) && present.Contains(kv.Value[1])) SendTrigger(kv.Value, "OnTriggerExit");
        }

        const float CellSize = 16f;
        static int s_visit;
        static void Cells(Vector3 min, Vector3 max, out int x0, out int z0, out int x1, out int z1)
        {
            x0 = CellOf(min.x); z0 = CellOf(min.z); x1 = CellOf(max.x); z1 = CellOf(max.z);
        }
        static int CellOf(float v) => (int)Math.Floor(Math.Max(-1e9f, Math.Min(1e9f, v)) / CellSize);

        static void ClearForces(Rigidbody b) =>
            b.m_accel = b.m_dv = b.m_torque = b.m_torqueImpulse = b.m_angAccel = b.m_dw = Vector3.zero;

        static long Key(Object a, Object b) => a.m_id < b.m_id ? ((long)a.m_id << 32) | (uint)b.m_id : ((long)b.m_id << 32) | (uint)a.m_id;

        static void Test(Collider a, Collider b, Dictionary<long, Pair> pairs, Dictionary<long, Collider[]> triggers)
        {
            if (!LayersCollide(a.gameObject.layer, b.gameObject.layer)) return;
            Vector3 margin = Vector3.one * 0.05f;
            if (!Geo.Overlap(a.m_min - margin, a.m_max + margin, b.m_min, b.m_max))
            {
                // A fast body may have passed through b during the step: test its swept bounds too.
                Rigidbody ba = a.m_body;
                if (ba == null || ba.isKinematic) return;
                Vector3 back = ba.st.prevPos - ba.transform.position;
                if (!Geo.Overlap(Vector3.Min(a.m_min, a.m_min + back) - margin, Vector3.Max(a.m_max, a.m_max + back) + margin, b.m_min, b.m_max)) return;
            }
            if (a.m_body != null && b.m_body != null && (Jointed(a.m_body, b.m_body) || Jointed(b.m_body, a.m_body))) return;
            bool dynA = a.m_body != null && !a.m_body.isKinematic, dynB = b.m_body != null && !b.m_body.isKinematic;
            // The sampled side: the moving one, never a mesh.
            Collider s = a, e = b;
            if (a is MeshCollider || (!dynA && dynB && !(b is MeshCollider))) { s = b; e = a; }
            bool meshes = s is MeshCollider;

            var list = new List<Contact>();
            if (a.isTrigger || b.isTrigger)
            {
                if (meshes || Generate(s, e, list, false))
                    triggers[Key(a, b)] = new[] { a, b };
                return;
            }
            if ((!dynA && !dynB) || meshes) return;
            if (!Generate(s, e, list, true)) return;
            Resolve(s, e, list, pairs);
        }

        // Bodies joined by a joint do not collide with each other (Unity's default).
        static bool Jointed(Rigidbody a, Rigidbody b)
        {
            Joint j = a.GetComponent<Joint>();
            return j != null && ReferenceEquals(j.connectedBody, b);
        }

        // Contacts of the spheres standing for s against the exact shape of e; normals point from e toward s.
        static bool Generate(Collider s, Collider e, List<Contact> list, bool sweep)
        {
            s_tmp.Clear();
            s.Samples(s_tmp);
            Rigidbody sb = s.m_body;
            bool moved = sweep && sb != null && !sb.isKinematic;
            Transform st = moved ? sb.transform : null;
            Vector3 pos = moved ? st.position : Vector3.zero;
            Quaternion back = moved ? sb.st.prevRot * Quaternion.Inverse(st.rotation) : Quaternion.identity;
            var mesh = e as MeshCollider;
            if (mesh != null)
            {
                Vector3 min = s.m_min, max = s.m_max;
                if (moved) { Vector3 b = sb.st.prevPos - pos; min = Vector3.Min(min, min + b); max = Vector3.Max(max, max + b); }
                mesh.Near(min - Vector3.one * 0.1f, max + Vector3.one * 0.1f, s_near);
                if (s_near.Count == 0) return false;
            }
            foreach (Sph sp in s_tmp)
            {
                Vector3 c = sp.c, pc = moved ? sb.st.prevPos + back * (c - pos) : c;
                float r = sp.r;
                Vector3 p, n;
                float depth;
                if (mesh != null)
                {
                    if (!mesh.SphereContact(c, pc, r, s_near, out p, out n, out depth)) continue;
                }
                else
                {
                    Vector3 mv = c - pc;
                    float ml = mv.magnitude;
                    if (ml > r * 0.5f && e.Ray(pc, mv / ml, ml, r, out float t, out n))
                    {
                        p = pc + mv / ml * t - n * r;
                        depth = r - Vector3.Dot(c - p, n);
                    }
                    else
                    {
                        if (!e.Closest(c, out p, out n, out float sd) || sd >= r) continue;
                        depth = r - sd;
                    }
                }
                if (depth <= 0f) continue;
                list.Add(new Contact { p = p, n = n, depth = depth });
            }
            return list.Count > 0;
        }

        // A body as the contact solver sees it during one Resolve (pose cached).
        struct BodyView
        {
            public Rigidbody b;
            public bool dyn, rot;
            public float im;
            public Vector3 com, ii;
            public Quaternion q, qi;

            public BodyView(Rigidbody body)
            {
                b = body; dyn = Solved(body); rot = dyn && !body.freezeRotation;
                im = dyn ? 1f / body.mass : 0f;
                com = body != null ? body.worldCenterOfMass : Vector3.zero;
                ii = dyn ? body.st.invInertia : Vector3.zero;
                q = dyn ? body.transform.rotation : Quaternion.identity;
                qi = Quaternion.Inverse(q);
            }
            Vector3 InvI(Vector3 v)
            {
                if (!rot) return Vector3.zero;
                Vector3 l = qi * v;
                return q * new Vector3(l.x * ii.x, l.y * ii.y, l.z * ii.z);
            }
            public Vector3 Vel(Vector3 p) => b == null ? Vector3.zero : b.isKinematic ? b.st.kinVel : b.m_velocity + Vector3.Cross(b.m_angularVelocity, p - com);
            public float InvAt(Vector3 p, Vector3 d)
            {
                if (!dyn) return 0f;
                Vector3 r = p - com;
                return im + Vector3.Dot(d, Vector3.Cross(InvI(Vector3.Cross(r, d)), r));
            }
            public void Apply(Vector3 j, Vector3 p)
            {
                if (!dyn) return;
                b.m_velocity += j * im;
                if (rot) b.m_angularVelocity += InvI(Vector3.Cross(p - com, j));
            }
        }

        static void Resolve(Collider s, Collider e, List<Contact> list, Dictionary<long, Pair> pairs)
        {
            Rigidbody A = s.m_body, B = e.m_body;
            float ia = Solved(A) ? A.InvMass : 0f, ib = Solved(B) ? B.InvMass : 0f;
            Vector3 va0 = A == null ? Vector3.zero : A.isKinematic ? A.st.kinVel : A.m_velocity;
            Vector3 vb0 = B == null ? Vector3.zero : B.isKinematic ? B.st.kinVel : B.m_velocity;

            // Push out of penetration, shared by inverse mass.
            Vector3 corr = Vector3.zero;
            for (int it = 0; it < 2; it++)
                foreach (Contact c in list)
                {
                    float rem = c.depth - Vector3.Dot(corr, c.n);
                    if (rem > 0f) corr += c.n * rem;
                }
            float wa = ia + ib > 0f ? ia / (ia + ib) : 0f;
            // Penetration is removed at once by moving the bodies' positions. Unity separates
            // bodies through velocity, capped by their maximum depenetration velocity, which is 10
            // by default.
            if (ia > 0f) Move(A, corr * wa);
            if (ib > 0f) Move(B, corr * (wa - 1f));

            // Remove approaching normal velocity, with friction (sequential impulses).
            var va = new BodyView(A);
            var vb = new BodyView(B);
            Vector3 impulse = Vector3.zero;
            for (int it = 0; it < (ia + ib > 0f ? 8 : 0); it++)
                foreach (Contact c in list)
                {
                    Vector3 vr = va.Vel(c.p) - vb.Vel(c.p);
                    float vn = Vector3.Dot(vr, c.n);
                    float k = va.InvAt(c.p, c.n) + vb.InvAt(c.p, c.n);
                    if (k <= 0f) continue;
                    float acc = Math.Max(c.jn - vn / k, 0f), dj = acc - c.jn;
                    c.jn = acc;
                    Vector3 j = c.n * dj;
                    va.Apply(j, c.p); vb.Apply(-j, c.p);
                    impulse += j;

                    vr = va.Vel(c.p) - vb.Vel(c.p);
                    Vector3 vt = vr - c.n * Vector3.Dot(vr, c.n);
                    float tl = vt.magnitude;
                    if (tl < 1e-6f) continue;
                    Vector3 tdir = vt / tl;
                    float kt = va.InvAt(c.p, tdir) + vb.InvAt(c.p, tdir);
                    float jt = Math.Min(tl / kt, Math.Max(Friction * c.jn - c.jt, 0f));
                    c.jt += jt;
                    va.Apply(-tdir * jt, c.p); vb.Apply(tdir * jt, c.p);
                    impulse -= tdir * jt;
                }

            Object es = (Object)A ?? s, ee = (Object)B ?? e;
            long key = Key(es, ee);
            if (!pairs.TryGetValue(key, out Pair pr))
            {
                pr = new Pair { e1 = es, b1 = A, b2 = B, c1 = s, c2 = e, rel1 = vb0 - va0 };
                pairs[key] = pr;
            }
            bool flip = !ReferenceEquals(pr.e1, es);
            foreach (Contact c in list)
                pr.contacts1.Add(flip ? new ContactPoint { m_Point = c.p, m_Normal = -c.n, m_This = e, m_Other = s }
                                      : new ContactPoint { m_Point = c.p, m_Normal = c.n, m_This = s, m_Other = e });
            pr.imp1 += flip ? -impulse : impulse;
        }

        // Bodies whose contacts are solved: dynamic ones not held by a joint (a held body follows its joint and meets
        // others as a moving wall; its contacts are still reported).
        static bool Solved(Rigidbody b) => b != null && !b.isKinematic && !b.st.held;

        static void Move(Rigidbody b, Vector3 delta)
        {
            if (delta.sqrMagnitude == 0f) return;
            b.transform.position += delta;
            foreach (Collider c in b.st.colliders) c.UpdateWorld();
        }

        static void SendCollision(Pair pr, string msg, bool exit)
        {
            var c1 = new ContactPoint[exit ? 0 : pr.contacts1.Count];
            var c2 = new ContactPoint[c1.Length];
            for (int i = 0; i < c1.Length; i++)
            {
                ContactPoint cp = pr.contacts1[i];
                c1[i] = cp;
                c2[i] = new ContactPoint { m_Point = cp.m_Point, m_Normal = -cp.m_Normal, m_This = cp.m_Other, m_Other = cp.m_This };
            }
            var to1 = new Collision { m_Body = pr.b2, m_Collider = pr.c2, m_Contacts = c1, m_Relative = pr.rel1, m_Impulse = pr.imp1 };
            var to2 = new Collision { m_Body = pr.b1, m_Collider = pr.c1, m_Contacts = c2, m_Relative = -pr.rel1, m_Impulse = -pr.imp1 };
            Deliver(pr.b1, pr.c1, c1, msg, to1);
            Deliver(pr.b2, pr.c2, c2, msg, to2);
        }

        // To the body's GameObject and to the GameObjects of this side's colliders in the contact.
        static void Deliver(Rigidbody body, Collider first, ContactPoint[] cps, string msg, object arg)
        {
            var gos = new List<GameObject>();
            if (body != null) gos.Add(body.gameObject);
            if (!gos.Contains(first.gameObject)) gos.Add(first.gameObject);
            foreach (ContactPoint cp in cps) if (!gos.Contains(cp.m_This.gameObject)) gos.Add(cp.m_This.gameObject);
            foreach (GameObject go in gos) go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
        }

        static void SendTrigger(Collider[] pair, string msg)
        {
            for (int side = 0; side < 2; side++)
            {
                Collider me = pair[side], other = pair[1 - side];
                GameObject g1 = me.gameObject, g2 = me.m_body != null ? me.m_body.gameObject : null;
                g1.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
                if (g2 != null && !ReferenceEquals(g2, g1)) g2.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
