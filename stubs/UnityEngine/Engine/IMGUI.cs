// Stand-in for the Unity engine (immediate-mode GUI: GUI, GUILayout, GUIStyle, GUISkin, Event): nothing is drawn; OnGUI sees the keys pressed through Input, the buttons the host or a test clicks by label and the text it types into a text field.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Layout = 8, Used = 12 }

    /// <summary>
    /// The event OnGUI is handling. Each frame, after LateUpdate, the frame loop sends OnGUI once with a Layout event,
    /// then once for each key that went down (KeyDown) or up (KeyUp) in that frame through <see cref="Input.SetKey"/>,
    /// then once for each click (MouseUp, button 0) or typing (KeyDown) the host or a test asked for with <see cref="GUI.Click"/>
    /// or <see cref="GUI.Type"/>, in the order asked.
    /// </summary>
    public class Event
    {
        public static Event current { get; set; } = new Event();

        internal string clickedLabel, typedText;
        internal int buttonsToSkip, fieldsToSkip;

        public EventType type { get; set; } = EventType.Layout;
        public KeyCode keyCode { get; set; }
        public int button { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag;

        /// <summary>The frame's events, each made current while the loop sends OnGUI; afterwards a blank Layout event is current.</summary>
        internal static IEnumerable<Event> Frame()
        {
            var events = new List<Event> { new Event() };
            events.AddRange(Input.KeysDown().Select(k => new Event { type = EventType.KeyDown, keyCode = k }));
            events.AddRange(Input.KeysUp().Select(k => new Event { type = EventType.KeyUp, keyCode = k }));
            events.AddRange(GUI.pending);
            GUI.pending.Clear();
            foreach (var e in events)
            {
                current = e;
                yield return e;
            }
            current = new Event();
        }

        /// <summary>True for the clicked button: the first one drawn with the clicked label, after the ones to skip; the click is then used.</summary>
        internal static bool Clicked(string text)
        {
            var e = current;
            if (e.type != EventType.MouseUp || e.clickedLabel != text) return false;
            if (e.buttonsToSkip-- > 0) return false;
            e.type = EventType.Used;
            return true;
        }

        /// <summary>The field's text, and the typed text after it for the first field drawn after the ones to skip; the typing is then used.</summary>
        internal static string Typed(string text)
        {
            var e = current;
            if (e.type != EventType.KeyDown || e.typedText == null || e.fieldsToSkip-- > 0) return text;
            e.type = EventType.Used;
            return text + e.typedText;
        }
    }

    public class GUIStyle { }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<Event> pending = new List<Event>();

        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) => Event.Clicked(text);

        /// <summary>
        /// For the host or a test: clicks, in the next frame's OnGUI, the GUI or GUILayout button drawn with that label;
        /// <paramref name="skip"/> buttons of the same label drawn before it are passed over (1 clicks the second one).
        /// </summary>
        public static void Click(string label, int skip = 0) => pending.Add(new Event { type = EventType.MouseUp, clickedLabel = label, buttonsToSkip = skip });

        /// <summary>For the host or a test: types the text, in the next frame's OnGUI, into the first text field drawn after <paramref name="skip"/> others.</summary>
        public static void Type(string text, int skip = 0) => pending.Add(new Event { type = EventType.KeyDown, typedText = text, fieldsToSkip = skip });
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void Label(string text) { }
        public static bool Button(string text) => Event.Clicked(text);
        public static string TextField(string text) => Event.Typed(text);
    }
}
