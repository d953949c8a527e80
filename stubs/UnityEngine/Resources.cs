// Stand-in for the Unity engine's Resources and TextAsset (UnityEngine), written for this game's scripts.
// Load asks the build's asset table first, then reads a data file under the Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, TextAsset> s_texts = new Dictionary<string, TextAsset>();
        /// <summary>
        /// Only these four extensions are read from disk as text here; Unity also imports other
        /// text formats, such as .json, as TextAsset.
        /// </summary>
        static readonly string[] s_extensions = { ".txt", ".csv", ".xml", ".bytes" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Object asset = EngineHost.s_build?.LoadAsset(path, systemTypeInstance);
            if (asset != null) return asset;
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            if (s_texts.TryGetValue(path, out var cached) && cached != null) return cached;
            foreach (var ext in s_extensions)
            {
                string file = Path.Combine(EngineHost.s_resourcesPath, path + ext);
                if (!File.Exists(file)) continue;
                byte[] bytes = File.ReadAllBytes(file);
                var ta = new TextAsset(bytes) { name = Path.GetFileName(path) };
                s_texts[path] = ta;
                return ta;
            }
            return null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => EngineHost.ToArray(type, EngineHost.FindAll(type, true, false));

        internal static void Reset() => s_texts.Clear();
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() { m_bytes = new byte[0]; }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
        public override string ToString() => text;
    }
}
