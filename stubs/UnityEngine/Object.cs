// Stand-in for the Unity engine's Object (UnityEngine), written for this game's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = ++s_nextId;
        internal bool m_destroyed;
        string m_name = "";

        public Object() { if (!(this is GameObject) && !(this is Component)) EngineHost.RegisterPlain(this); }
        internal Object CloneRaw()
        {
            var o = (Object)MemberwiseClone();
            o.m_id = ++s_nextId; o.m_destroyed = false;
            EngineHost.RegisterPlain(o);
            return o;
        }

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public int GetInstanceID() => m_id;
        /// <summary>
        /// Only the short type name is written here, as "Cube (GameObject)", where Unity writes it
        /// with its namespace, as "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object o) => o is Object ob ? this == ob : (o == null && m_destroyed);
        public override int GetHashCode() => m_id;

        internal static bool Alive(Object o) => (object)o != null && !o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, true, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Alive(go)) return;
            go.transform.root.gameObject.m_dontDestroy = true;
        }

        // ---- Find ----
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineHost.FindAll(type, false, true)) return o;
            return null;
        }
        public static Object[] FindObjectsOfType(Type type) => EngineHost.ToArray(type, EngineHost.FindAll(type, false, false));
    }

    // Deep clone of a GameObject hierarchy (or a plain asset) for Instantiate.
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type t)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(t, out var f)) return f;
                var list = new List<FieldInfo>();
                // Private fields without SerializeField, NonSerialized fields and readonly fields
                // are gathered too, so Instantiate copies them into the clone. Unity's Instantiate
                // carries over only serialized fields and leaves the rest at their initializer
                // values.
                for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
                {
                    if (x == typeof(Object) || x == typeof(Component) || x == typeof(Behaviour) || x == typeof(MonoBehaviour) || x == typeof(Transform) || x == typeof(GameObject)) continue;
                    foreach (var fi in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) list.Add(fi);
                }
                f = list.ToArray();
                s_fields[t] = f;
                return f;
            }
        }

        internal static Object Clone(Object original, bool place, Vector3 pos, Quaternion rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneRaw();
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var gos = new List<GameObject>();
            Collect(srcGo.transform, gos);
            var newGos = new List<GameObject>();
            // create GameObjects and components without messages
            foreach (var g in gos)
            {
                var ng = new GameObject(g.name, true);
                ng.m_active = g.m_active; ng.layer = g.layer; ng.m_tag = g.m_tag; ng.isStatic = g.isStatic;
                map[g] = ng;
                newGos.Add(ng);
                foreach (var c in g.m_components)
                {
                    if (c.m_destroyed) continue;
                    Component nc = c is Transform ? ng.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                    nc.m_gameObject = ng;
                    if (!(c is Transform)) ng.m_components.Add(nc);
                    map[c] = nc;
                }
            }
            // hierarchy and transforms
            for (int i = 0; i < gos.Count; i++)
            {
                Transform st = gos[i].transform, nt = newGos[i].transform;
                nt.m_localPosition = st.m_localPosition; nt.m_localRotation = st.m_localRotation; nt.m_localScale = st.m_localScale;
                if (i > 0) { nt.m_parent = (Transform)map[st.m_parent]; nt.m_parent.m_children.Add(nt); }
            }
            // fields
            foreach (var g in gos)
                foreach (var c in g.m_components)
                {
                    if (c.m_destroyed) continue;
                    var nc = (Component)map[c];
                    CopyFields(c, nc, map);
                    if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                }
            newGos[0].name = srcGo.name + "(Clone)";
            Transform root = newGos[0].transform;
            if (place) { root.m_localPosition = pos; root.m_localRotation = rot; }
            else { root.m_localPosition = srcGo.transform.position; root.m_localRotation = srcGo.transform.rotation; }
            root.m_localScale = srcGo.transform.m_localScale;
            foreach (var ng in newGos) EngineHost.Register(ng);
            foreach (var ng in newGos) EngineHost.Created(ng);
            return (Object)map[original];
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            if (t.gameObject.m_destroyed) return;
            list.Add(t.gameObject);
            foreach (var c in t.m_children) Collect(c, list);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                if (f.IsInitOnly && f.FieldType.IsValueType) { f.SetValue(dst, f.GetValue(src)); continue; }
                object v = f.GetValue(src);
                if (Copyable(v)) f.SetValue(dst, CopyValue(v, map));
            }
        }

        static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.Assembly == typeof(Object).Assembly;

        // Values Unity would copy into a clone; others keep the clone's own field initializer value.
        static bool Copyable(object v)
        {
            if (v == null) return true;
            if (v is Delegate) return false;
            if (v is Object || v is string || v is Array) return true;
            Type t = v.GetType();
            if (t.IsValueType) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            return IsUserSerializable(t);
        }

        static bool IsUserSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !t.FullName.StartsWith("System.");

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate) return v is Delegate ? null : v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType)
            {
                if (Plain(t) || !IsUserSerializable(t)) return v;
                object box = Activator.CreateInstance(t);
                CopyFields(v, box, map);
                return box;
            }
            // Through map, an object reached from two fields stays one shared copy, a null field
            // stays null, and the copy keeps the runtime type. Unity's serializer copies each
            // custom class field inline as its own value, by the declared type, and gives an empty
            // instance for null.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                Type et = t.GetElementType();
                if (a.Rank == 1 && !(et.IsValueType && Plain(et)) && et != typeof(string))
                    for (int i = 0; i < na.Length; i++) { var e = na.GetValue(i); if (Copyable(e)) na.SetValue(CopyValue(e, map), i); }
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in list) nl.Add(Copyable(e) ? CopyValue(e, map) : e);
                return nl;
            }
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
