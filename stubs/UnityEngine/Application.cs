// Stand-in for the Unity engine's Application (UnityEngine), written for this game's scripts.
using System;

namespace UnityEngine
{
    public static class Application
    {
        internal static string m_loadedLevelName = "";
        internal static bool m_isLoadingLevel;

        /// <summary>
        /// Fixed values in this stub: Unity gives true for isEditor when running in the editor, and
        /// false for isPlaying in edit mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string persistentDataPath => EngineHost.s_dataPath;
        public static string loadedLevelName => m_loadedLevelName;
        public static bool isLoadingLevel => m_isLoadingLevel;

        static int IndexOf(string name)
        {
            int i = EngineHost.s_build == null ? -1 : Array.IndexOf(EngineHost.s_build.Levels, name);
            if (i < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
            return i;
        }
        static bool Valid(int index)
        {
            bool ok = EngineHost.s_build != null && index >= 0 && index < EngineHost.s_build.Levels.Length;
            if (!ok) Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
            return ok;
        }

        // The load happens at the end of the current frame; a later call in the same frame replaces the target.
        public static void LoadLevel(string name) { int i = IndexOf(name); if (i >= 0) LoadLevel(i); }
        public static void LoadLevel(int index)
        {
            if (!Valid(index)) return;
            m_isLoadingLevel = true;
            EngineHost.RequestLevel(index, null);
        }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            int i = IndexOf(name);
            return i >= 0 ? LoadLevelAsync(i) : null;
        }
        public static AsyncOperation LoadLevelAsync(int index)
        {
            if (!Valid(index)) return null;
            var op = new AsyncOperation();
            m_isLoadingLevel = true;
            EngineHost.RequestLevel(index, op);
            return op;
        }

        public static void Quit() => EngineHost.Quit();

        internal static void Reset() { m_loadedLevelName = ""; m_isLoadingLevel = false; }
    }
}
