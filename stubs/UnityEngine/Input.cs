// Stand-in for the Unity engine: Input read by the scripts, set by the host (SetKey/SetAxis/SetButton, not Unity API) as a keyboard would.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space = 32, A = 97, E = 101, Q = 113, S = 115, Z = 122,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, LeftShift = 304, LeftControl = 306
    }

    public static class Input
    {
        // What the host holds now; what the current frame sees, and what the previous frame saw (for Down/Up).
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_frameKeys = new HashSet<KeyCode>(), s_prevKeys = new HashSet<KeyCode>();
        static readonly HashSet<string> s_buttons = new HashSet<string>(), s_frameButtons = new HashSet<string>(), s_prevButtons = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static void SetKey(KeyCode key, bool down) { if (down) s_keys.Add(key); else s_keys.Remove(key); }
        public static void SetButton(string name, bool down) { if (down) s_buttons.Add(name); else s_buttons.Remove(name); }
        public static void SetAxis(string name, float value) { s_axes[name] = value; }

        public static bool GetKey(KeyCode key) { return s_frameKeys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_frameKeys.Contains(key) && !s_prevKeys.Contains(key); }

        public static bool GetButton(string buttonName) { return s_frameButtons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return s_frameButtons.Contains(buttonName) && !s_prevButtons.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !s_frameButtons.Contains(buttonName) && s_prevButtons.Contains(buttonName); }

        // An axis the host never set reads 0.
        public static float GetAxis(string axisName) { float v; return s_axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static bool anyKey { get { return s_frameKeys.Count > 0 || s_frameButtons.Count > 0; } }

        // Called by Engine.Frame at the start of each frame.
        internal static void NextFrame()
        {
            s_prevKeys.Clear(); s_prevKeys.UnionWith(s_frameKeys);
            s_frameKeys.Clear(); s_frameKeys.UnionWith(s_keys);
            s_prevButtons.Clear(); s_prevButtons.UnionWith(s_frameButtons);
            s_frameButtons.Clear(); s_frameButtons.UnionWith(s_buttons);
        }

        internal static void Reset()
        {
            s_keys.Clear(); s_frameKeys.Clear(); s_prevKeys.Clear();
            s_buttons.Clear(); s_frameButtons.Clear(); s_prevButtons.Clear();
            s_axes.Clear();
        }
    }
}
