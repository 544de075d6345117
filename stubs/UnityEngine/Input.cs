// Stand-in for the game engine (UnityEngine): keyboard and mouse state, set by the host and read by the scripts.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The host sets the state with SetKey / SetMouseButton and the mousePosition and
    /// mouseScrollDelta setters; a key or button pressed since the last frame reads as
    /// "down" for the next frame only, and the scroll delta also lasts one frame.
    /// Mouse buttons: 0 left, 1 right, 2 middle.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly bool[] mouseHeld = new bool[3];
        private static readonly bool[] mouseDown = new bool[3];

        /// <summary>In screen pixels, (0, 0) at the bottom-left.</summary>
        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && mouseDown[button];

        /// <summary>Host: presses or releases a key.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            else if (!pressed)
            {
                held.Remove(key);
            }
        }

        /// <summary>Host: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && !mouseHeld[button])
            {
                mouseHeld[button] = true;
                mouseDown[button] = true;
            }
            else if (!pressed)
            {
                mouseHeld[button] = false;
            }
        }

        /// <summary>End of frame: the one-frame states are cleared.</summary>
        internal static void EndFrame()
        {
            down.Clear();
            for (int i = 0; i < 3; i++)
            {
                mouseDown[i] = false;
            }
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            for (int i = 0; i < 3; i++)
            {
                mouseHeld[i] = false;
            }
            mousePosition = Vector3.zero;
        }
    }
}
