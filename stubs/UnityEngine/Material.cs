// Stand-in for the Unity engine's Material and Shader (UnityEngine), written for this game's scripts.
// Plain holders of their values: nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        // Every name finds a shader; the same name gives the same object.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out Shader s)) { s = new Shader { name = name }; s_Shaders[name] = s; }
            return s;
        }

        // The properties that a built-in shader declares: all a main texture, the particle shaders a
        // tint colour, the others a main colour.
        internal bool HasProperty(string propertyName) =>
            propertyName == "_MainTex" || propertyName == (name.StartsWith("Particles/") ? "_TintColor" : "_Color");
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        internal Renderer m_Owner;   // the renderer that made this instance through Renderer.material

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
            foreach (var kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset
        {
            get => m_Offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero;
            set => m_Offsets["_MainTex"] = value;
        }
        public Vector2 mainTextureScale
        {
            get => m_Scales.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.one;
            set => m_Scales["_MainTex"] = value;
        }

        public Color GetColor(string propertyName) => m_Colors.TryGetValue(propertyName, out Color c) ? c : (propertyName == "_Color" ? Color.white : Color.clear);
        public void SetColor(string propertyName, Color color) => m_Colors[propertyName] = color;
        public Texture GetTexture(string propertyName) => m_Textures.TryGetValue(propertyName, out Texture t) ? t : null;
        public void SetTexture(string propertyName, Texture texture) => m_Textures[propertyName] = texture;

        public bool HasProperty(string propertyName) => shader != null && shader.HasProperty(propertyName);
    }
}
