// Stand-in for Unity's Input: the mouse holds the state that the Player or a test sets through the
// stand-in's own surface below (no key or touch is ever pressed); "Down"/"Up" edges last one frame
// (Engine.Step ends it).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Tab = 9, Return = 13, Escape = 27, L = 108, R = 114, KeypadEnter = 271, RightShift = 303, LeftShift = 304 }
    public enum TouchPhase { Began, Moved }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly bool[] buttonHeld = new bool[3], buttonDown = new bool[3], buttonUp = new bool[3];
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static DeviceOrientation deviceOrientation { get; private set; }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return buttonHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonDown[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonUp[button]; }
        public static Touch GetTouch(int index) { return touchList[index]; }

        /// <summary>Only the "Mouse ScrollWheel" axis moves here: the wheel, at Unity's sensitivity of 0.1.</summary>
        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y * 0.1f : 0f;
        }

        // ---- The stand-in's own surface (Unity has none): the Player and tests feed input here. ----

        /// <summary>Presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool isHeld)
        {
            if (buttonHeld[button] != isHeld)
                (isHeld ? buttonDown : buttonUp)[button] = true;
            buttonHeld[button] = isHeld;
        }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        /// <summary>A wheel turn for the coming frame.</summary>
        public static void SetMouseScrollDelta(Vector2 delta) { mouseScrollDelta = delta; }

        /// <summary>Called by Engine.Step at the end of each frame: the one-frame edges end.</summary>
        internal static void EndFrame()
        {
            down.Clear();
            System.Array.Clear(buttonDown);
            System.Array.Clear(buttonUp);
            mouseScrollDelta = Vector2.zero;
        }
    }
}
