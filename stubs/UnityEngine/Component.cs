// Stand-in for the Unity engine's Component (UnityEngine), written for this game's scripts.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken, m_pendingAwake;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject?.name; set { if (m_gameObject != null) m_gameObject.name = value; } }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string t) => m_gameObject.CompareTag(t);

        public Renderer renderer => m_gameObject.renderer;
        public Rigidbody rigidbody => m_gameObject.rigidbody;
        public Collider collider => m_gameObject.collider;
        public Camera camera => m_gameObject.camera;

        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);

        // Hooks for engine-side components (not MonoBehaviours): called when Awake would be, and when destroyed.
        internal virtual void EngineAwake() { }
        internal virtual void EngineDestroy() { }
    }
}
