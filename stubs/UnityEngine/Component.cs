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
        public Light light => m_gameObject.light;
        public AudioSource audio => m_gameObject.audio;

        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(string type) => m_gameObject.GetComponent(type);
        public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public Component GetComponentInChildren(Type type) => m_gameObject.GetComponentInChildren(type);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, null, options);

        // Hooks for engine-side components (not MonoBehaviours): called when Awake would be, and when destroyed.
        internal virtual void EngineAwake() { }
        internal virtual void EngineDestroy() { }
    }
}
