// Stand-in for Unity's input (UnityEngine): keys, the default axes and the mouse, fed by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, D = 100, E = 101, Q = 113, R = 114, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_releaseAtEnd = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> s_mouseAxes = new Dictionary<string, float>();

        /// <summary>The default input manager's axes that the scripts read: negative and positive keys (main and alternative).</summary>
        private static readonly Dictionary<string, (KeyCode[] neg, KeyCode[] pos)> s_axisKeys = new Dictionary<string, (KeyCode[], KeyCode[])>
        {
            { "Horizontal", (new[] { KeyCode.A, KeyCode.LeftArrow }, new[] { KeyCode.D, KeyCode.RightArrow }) },
            { "Vertical", (new[] { KeyCode.S, KeyCode.DownArrow }, new[] { KeyCode.W, KeyCode.UpArrow }) },
            { "Jump", (new KeyCode[0], new[] { KeyCode.Space }) },
            { "Fire3", (new KeyCode[0], new[] { KeyCode.LeftShift, KeyCode.Mouse2 }) },
        };

        // ------------------------------------------------ the host's side

        /// <summary>Presses a key; it stays down until Release.</summary>
        public static void Press(KeyCode key)
        {
            if (s_held.Add(key)) s_down.Add(key);
        }

        public static void Release(KeyCode key)
        {
            if (s_held.Remove(key)) s_up.Add(key);
        }

        /// <summary>Presses a key for one frame.</summary>
        public static void Tap(KeyCode key)
        {
            Press(key);
            s_releaseAtEnd.Add(key);
        }

        /// <summary>Mouse movement for the next frame (the Mouse X and Mouse Y axes).</summary>
        public static void MoveMouse(float x, float y)
        {
            s_mouseAxes["Mouse X"] = x;
            s_mouseAxes["Mouse Y"] = y;
        }

        internal static void ResetState()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_releaseAtEnd.Clear();
            s_axes.Clear();
            s_mouseAxes.Clear();
        }

        /// <summary>Ends the frame: Down and Up last one frame; axes move toward their keys.</summary>
        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_mouseAxes.Clear();
            foreach (KeyCode key in s_releaseAtEnd) Release(key);
            s_releaseAtEnd.Clear();
        }

        private static float Raw(string axis)
        {
            if (s_mouseAxes.TryGetValue(axis, out float mouse)) return mouse;
            if (!s_axisKeys.TryGetValue(axis, out (KeyCode[] neg, KeyCode[] pos) keys))
            {
                if (axis == "Mouse X" || axis == "Mouse Y") return 0f;
                throw new ArgumentException("Input Axis " + axis + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            }
            float v = 0f;
            foreach (KeyCode k in keys.pos) if (s_held.Contains(k)) { v += 1f; break; }
            foreach (KeyCode k in keys.neg) if (s_held.Contains(k)) { v -= 1f; break; }
            return v;
        }

        // ------------------------------------------------ the scripts' side

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return s_up.Contains(KeyCode.Mouse0 + button); }
        public static bool GetButton(string name) { return Raw(name) != 0f; }

        /// <summary>Axes move toward their keys' value and snap through zero, as the default input settings do.</summary>
        public static float GetAxis(string axisName)
        {
            float target = Raw(axisName);
            if (s_mouseAxes.ContainsKey(axisName) || axisName.StartsWith("Mouse")) return target;
            s_axes.TryGetValue(axisName, out float current);
            if (s_axes.ContainsKey("@" + axisName) && s_axes["@" + axisName] == Time.frameCount) return current;
            if (target != 0f && Mathf.Sign(target) != Mathf.Sign(current) && current != 0f) current = 0f;
            // Keyboard axes ease at 3 units a second; the button axes (Jump, Fire3) at 1000, at once.
            float rate = axisName == "Horizontal" || axisName == "Vertical" ? 3f : 1000f;
            current = Mathf.MoveTowards(current, target, rate * Time.unscaledDeltaTime);
            s_axes[axisName] = current;
            s_axes["@" + axisName] = Time.frameCount;
            return current;
        }

        /// <summary>Key names: the digits "0" to "9" (the number row).</summary>
        private static KeyCode KeyFromName(string name)
        {
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
