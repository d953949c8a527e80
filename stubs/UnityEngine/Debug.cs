// Stand-in for the Unity engine's Debug (UnityEngine), written for this game's scripts.
// Every log call writes one line to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => false;
        static string Text(object m) => m == null ? "Null" : m.ToString();
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
    }
}
