// Stand-in for the Unity engine's PlayerPrefs (UnityEngine), written for this game's scripts.
// Kept in <dataPath>/PlayerPrefs.txt, one "key<TAB>type<TAB>value" a line, written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(EngineHost.s_dataPath, "PlayerPrefs.txt");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static int GetInt(string key, int defaultValue = 0) => s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => s_values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        /// <summary>
        /// In this stub each SetInt call rewrites the whole file at once, unlike Unity, which keeps
        /// changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { s_values[key] = value; Save(); }

        public static void Save()
        {
            if (string.IsNullOrEmpty(EngineHost.s_dataPath)) return;
            var sb = new StringBuilder();
            foreach (var kv in s_values)
            {
                string type = kv.Value is int ? "int" : kv.Value is float ? "float" : "string";
                string val = kv.Value is float f ? f.ToString("R", Inv) : Convert.ToString(kv.Value, Inv);
                sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(val)).Append('\n');
            }
            Directory.CreateDirectory(EngineHost.s_dataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        internal static void Load()
        {
            s_values.Clear();
            if (string.IsNullOrEmpty(EngineHost.s_dataPath) || !File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unescape(p[0]), val = Unescape(p[2]);
                if (p[1] == "int" && int.TryParse(val, NumberStyles.Integer, Inv, out int i)) s_values[key] = i;
                else if (p[1] == "float" && float.TryParse(val, NumberStyles.Float, Inv, out float f)) s_values[key] = f;
                else if (p[1] == "string") s_values[key] = val;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
