// Stand-in for the Unity engine's GameObject (UnityEngine), written for this game's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        internal bool m_dontDestroy;
        internal bool m_isAsset;
        internal string m_tag = "Untagged";
        Transform m_transform;

        public int layer;
        public bool isStatic;

        public GameObject(string name) : this(name, true)
        {
            EngineHost.Register(this);
            EngineHost.Created(this);
        }
        internal GameObject(string name, bool raw)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
        }

        public Transform transform => m_transform;
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag only compares strings in this stub,
        /// unlike Unity, which reports an error for a tag not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value; }
        public bool CompareTag(string t) => m_tag == t;

        // Unity 3: the object's own flag; children keep theirs.
        public bool active
        {
            get => m_active;
            set
            {
                if (m_active == value || m_destroyed) return;
                m_active = value;
                EngineHost.ActiveChanged(this);
            }
        }
        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (var c in transform.m_children.ToArray()) c.gameObject.SetActiveRecursively(state);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && !req.IsInterface && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        static bool Live(Component c) => !c.m_destroyed;

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (Live(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (var c in m_components) if (Live(c) && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in m_components) if (Live(c) && c is T t) l.Add(t);
            return l.ToArray();
        }
        public Component GetComponentInChildren(Type type)
        {
            if (!m_active) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var ch in transform.m_children)
            {
                if (ch.gameObject.m_destroyed) continue;
                var r = ch.gameObject.GetComponentInChildren(type);
                if (r != null) return r;
            }
            return null;
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
        internal void CollectInChildren<T>(Type type, bool includeInactive, List<T> list)
        {
            if (m_destroyed || (!includeInactive && !m_active)) return;
            foreach (var c in m_components) if (Live(c) && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            foreach (var ch in transform.m_children) ch.gameObject.CollectInChildren(type, includeInactive, list);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            CollectInChildren(typeof(T), includeInactive, l);
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        // ---- messages ----
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            if (m_active && !m_destroyed)
                foreach (var c in m_components.ToArray())
                    if (c is MonoBehaviour mb && !c.m_destroyed) found |= EngineHost.Send(mb, methodName, value, true);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- shortcuts ----
        public Renderer renderer => GetComponent<Renderer>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Camera camera => GetComponent<Camera>();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            // Every primitive gets a MeshCollider that shares the generated mesh in this stub,
            // unlike Unity, which gives a cube a BoxCollider, a sphere a SphereCollider, a capsule
            // or cylinder a CapsuleCollider and a plane a MeshCollider.
            go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
            return go;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.TrimStart('/').Split('/');
            foreach (var go in EngineHost.SceneGameObjects())
            {
                if (!go.m_active || go.name != parts[0]) continue;
                if (name.StartsWith("/") && go.transform.m_parent != null) continue;
                if (parts.Length == 1) return go;
                var t = go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.gameObject.m_active) return t.gameObject;
            }
            return null;
        }
    }
}
