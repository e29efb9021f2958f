// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase (Unity engine): reports what the host or a test set.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        static readonly bool[] mouseHeld = new bool[3];
        static readonly int[] mouseDownFrame = { -1, -1, -1 };
        static readonly int[] mouseUpFrame = { -1, -1, -1 };
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];
        static string[] joysticks = new string[0];

        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static string[] GetJoystickNames() { return (string[])joysticks.Clone(); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { int f; return downFrame.TryGetValue(key, out f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { int f; return upFrame.TryGetValue(key, out f) && f == Time.frameCount; }
        /// <summary>
        /// An axis that was never set reads as 0 here, whereas Unity throws an ArgumentException
        /// for an axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && mouseDownFrame[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && mouseUpFrame[button] == Time.frameCount; }

        // Host/test side, between frames: a press or release is Down/Up during the next frame (EngineLoop.Frame).
        static int Next { get { return Time.frameCount + 1; } }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed == held.Contains(key)) return;
            if (pressed) { held.Add(key); downFrame[key] = Next; }
            else { held.Remove(key); upFrame[key] = Next; }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (mouseHeld[button] == pressed) return;
            mouseHeld[button] = pressed;
            if (pressed) mouseDownFrame[button] = Next; else mouseUpFrame[button] = Next;
        }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetTouches(params Touch[] current) { touchList = current != null ? (Touch[])current.Clone() : new Touch[0]; }
        public static void SetJoystickNames(params string[] names) { joysticks = names != null ? (string[])names.Clone() : new string[0]; }

        public static void ResetInput()
        {
            held.Clear(); downFrame.Clear(); upFrame.Clear(); axes.Clear();
            for (int i = 0; i < 3; i++) { mouseHeld[i] = false; mouseDownFrame[i] = -1; mouseUpFrame[i] = -1; }
            touchList = new Touch[0]; joysticks = new string[0]; mousePosition = Vector3.zero;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Escape = 27, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Print = 316, Menu = 319, JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333
    }
}
