// Stand-in for Unity's Input (UnityEngine): state that the host sets; the press and release of a
// mouse button are seen during the frame that follows.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && held.Add(button)) down.Add(button);
            if (!pressed && held.Remove(button)) up.Add(button);
        }

        /// <summary>A key pressed by the host is seen as down during the frame that follows.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        public static bool GetMouseButton(int button) { return held.Contains(button); }

        public static bool GetMouseButtonDown(int button) { return down.Contains(button); }

        public static bool GetMouseButtonUp(int button) { return up.Contains(button); }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            keysDown.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        None = 0,
        R = 114,
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }
}
