// Stand-in for the Unity engine (no Unity here): Input (state set by the host or a test), KeyCode, Cursor, CursorLockMode, Event, EventType, GUIContent.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space = 32, E = 101, Q = 113, LeftShift = 304, LeftControl = 306 }

    // Held state is set through the static setters and stays until changed. Down and Up compare it with
    // the state at the end of the previous frame; EngineHost.Frame calls NextFrame at the end of each frame.
    public static partial class Input
    {
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_PrevKeys = new HashSet<KeyCode>();
        static readonly HashSet<string> s_Buttons = new HashSet<string>(), s_PrevButtons = new HashSet<string>();
        static readonly bool[] s_Mouse = new bool[3], s_PrevMouse = new bool[3];
        // Default button bindings: a named button is also held while its key is.
        static readonly Dictionary<string, KeyCode> s_ButtonKeys = new Dictionary<string, KeyCode> { ["Jump"] = KeyCode.Space };

        public static Vector3 mousePosition { get; set; }

        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;
        public static void SetKey(KeyCode key, bool down) { if (down) s_Keys.Add(key); else s_Keys.Remove(key); }
        public static void SetButton(string buttonName, bool down) { if (down) s_Buttons.Add(buttonName); else s_Buttons.Remove(buttonName); }
        public static void SetMouseButton(int button, bool down) => s_Mouse[button] = down;

        public static void NextFrame()
        {
            s_PrevKeys.Clear(); s_PrevKeys.UnionWith(s_Keys);
            s_PrevButtons.Clear(); s_PrevButtons.UnionWith(s_Buttons);
            s_Mouse.CopyTo(s_PrevMouse, 0);
        }

        public static void Reset()
        {
            s_Axes.Clear(); s_Keys.Clear(); s_PrevKeys.Clear(); s_Buttons.Clear(); s_PrevButtons.Clear();
            System.Array.Clear(s_Mouse); System.Array.Clear(s_PrevMouse);
            mousePosition = Vector3.zero;
        }

        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);

        static bool Button(string name, bool prev) =>
            (prev ? s_PrevButtons : s_Buttons).Contains(name) ||
            (s_ButtonKeys.TryGetValue(name, out var k) && (prev ? s_PrevKeys : s_Keys).Contains(k));
        public static bool GetButtonDown(string buttonName) => Button(buttonName, false) && !Button(buttonName, true);

        public static bool GetMouseButton(int button) => s_Mouse[button];
        public static bool GetMouseButtonDown(int button) => s_Mouse[button] && !s_PrevMouse[button];
        public static bool GetMouseButtonUp(int button) => !s_Mouse[button] && s_PrevMouse[button];
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5 }

    // The GUI event being handled; null outside event handling unless a test sets one.
    public partial class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
    }

    public partial class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }
}
