// Stand-in for the Unity engine's Input and KeyCode (UnityEngine), written for this game's scripts.
// The host drives it: Simulate* press for the next frame only, SetAxis holds a value until changed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_pendingKeys = new HashSet<KeyCode>(), s_keys = new HashSet<KeyCode>();
        static readonly HashSet<string> s_pendingButtons = new HashSet<string>(), s_buttons = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static bool s_pendingClick, s_click;
        static Vector3 s_mouse;

        // ---- host side ----
        public static void SimulateKey(KeyCode key) => s_pendingKeys.Add(key);
        public static void SimulateButton(string buttonName) => s_pendingButtons.Add(buttonName);
        public static void SimulateMouseClick() => s_pendingClick = true;
        public static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

        internal static void BeginFrame()
        {
            s_keys.Clear(); s_keys.UnionWith(s_pendingKeys); s_pendingKeys.Clear();
            s_buttons.Clear(); s_buttons.UnionWith(s_pendingButtons); s_pendingButtons.Clear();
            s_click = s_pendingClick; s_pendingClick = false;
        }
        internal static void Reset()
        {
            s_pendingKeys.Clear(); s_keys.Clear(); s_pendingButtons.Clear(); s_buttons.Clear();
            s_axes.Clear(); s_pendingClick = s_click = false; s_mouse = Vector3.zero;
        }

        // ---- game side ----
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetButtonDown(string buttonName) => s_buttons.Contains(buttonName);
        public static bool GetKey(KeyCode key) => s_keys.Contains(key) || (key == KeyCode.Mouse0 && s_click);
        /// <summary>
        /// GetKeyDown equals GetKey in this stub, while Unity reports GetKeyDown only on a key's
        /// first pressed frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => GetKey(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && s_click;
        public static bool anyKey => s_keys.Count > 0 || s_buttons.Count > 0 || s_click;
        public static bool anyKeyDown => anyKey;
        public static Vector3 mousePosition => s_mouse;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
