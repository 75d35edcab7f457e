// Stand-in host, device part: the keyboard and mouse state that the start feeds and Input reads; the quit flag.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        // A key is down from frame downAt until frame upAt (exclusive); fed input is seen from the
        // next frame that starts, as Unity samples devices at the start of a frame.
        struct KeyState
        {
            public int downAt;
            public int upAt;
        }

        static readonly Dictionary<KeyCode, KeyState> keys = new Dictionary<KeyCode, KeyState>();
        static int inputFrame;
        static int scrollFrame = -1;
        static Vector2 scroll;
        static readonly bool inputHooked = HookInput();

        internal static Vector3 mousePosition;

        // Set by Application.Quit; the start stops running frames when it is set.
        public static bool QuitRequested { get; set; }

        public static void PressKey(KeyCode key)
        {
            if (IsKeyHeld(key))
                return;
            keys[key] = new KeyState { downAt = inputFrame + 1, upAt = int.MaxValue };
        }

        public static void ReleaseKey(KeyCode key)
        {
            KeyState state;
            if (!keys.TryGetValue(key, out state) || state.upAt != int.MaxValue)
                return;
            // A key pressed and released before a frame ran still counts as down for that frame.
            state.upAt = System.Math.Max(inputFrame + 1, state.downAt + 1);
            keys[key] = state;
        }

        public static void TapKey(KeyCode key)
        {
            PressKey(key);
            ReleaseKey(key);
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        public static void PressMouseButton(int button)
        {
            PressKey(KeyCode.Mouse0 + button);
        }

        public static void ReleaseMouseButton(int button)
        {
            ReleaseKey(KeyCode.Mouse0 + button);
        }

        public static void ScrollMouse(float amount)
        {
            scroll = new Vector2(0f, amount);
            scrollFrame = inputFrame + 1;
        }

        internal static bool IsKeyHeld(KeyCode key)
        {
            KeyState state;
            return keys.TryGetValue(key, out state) && state.downAt <= inputFrame && inputFrame < state.upAt;
        }

        internal static bool IsKeyDown(KeyCode key)
        {
            KeyState state;
            return keys.TryGetValue(key, out state) && state.downAt == inputFrame;
        }

        internal static bool IsKeyUp(KeyCode key)
        {
            KeyState state;
            return keys.TryGetValue(key, out state) && state.upAt == inputFrame;
        }

        internal static bool AnyKeyDown()
        {
            foreach (KeyState state in keys.Values)
                if (state.downAt == inputFrame)
                    return true;
            return false;
        }

        internal static Vector2 MouseScroll()
        {
            return scrollFrame == inputFrame ? scroll : Vector2.zero;
        }

        static bool HookInput()
        {
            FrameStarted += () => inputFrame++;
            return true;
        }
    }
}
