// Stand-in for the Unity engine (Input, KeyCode): no device is read; the host or a test sets the state with SetKey (OnGUI also sees its changes as key events), SetAxis and mousePosition; no mouse button is ever pressed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96, A = 97, C = 99, D = 100, E = 101, F = 102, G = 103, I = 105, Q = 113, R = 114, S = 115, T = 116,
        V = 118, W = 119, X = 120, Z = 122,
        Keypad2 = 258, Keypad3 = 259, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9,
        RightShift = 303, LeftShift = 304, LeftControl = 306, LeftAlt = 308
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldLastFrame = new HashSet<KeyCode>(),
            down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>Where the mouse is, in pixels; the host or a test sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Presses or releases a key; GetKeyDown/GetKeyUp see the change in the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) held.Add(key);
            else held.Remove(key);
        }

        /// <summary>Sets the value GetAxis gives for the axis (for example "Mouse X").</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKeyDown => down.Count > 0;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;

        internal static IEnumerable<KeyCode> KeysDown() => down.ToArray();
        internal static IEnumerable<KeyCode> KeysUp() => up.ToArray();

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            down.UnionWith(held.Except(heldLastFrame));
            up.UnionWith(heldLastFrame.Except(held));
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
        }

        internal static void Reset()
        {
            held.Clear();
            axes.Clear();
            BeginFrame();
            BeginFrame();
            mousePosition = Vector3.zero;
        }
    }
}
