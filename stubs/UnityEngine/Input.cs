// Stand-in for UnityEngine's Input: keys, mouse buttons, pointer and axes read from the host's device stand-in.
using System;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Host.mousePosition; }
        }

        public static Vector2 mouseScrollDelta
        {
            get { return Host.MouseScroll(); }
        }

        public static bool anyKeyDown
        {
            get { return Host.AnyKeyDown(); }
        }

        public static bool GetKey(KeyCode key)
        {
            return Host.IsKeyHeld(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Host.IsKeyDown(key);
        }

        public static bool GetKey(string name)
        {
            return Host.IsKeyHeld(KeyFromName(name));
        }

        public static bool GetKeyDown(string name)
        {
            return Host.IsKeyDown(KeyFromName(name));
        }

        public static bool GetMouseButton(int button)
        {
            return Host.IsKeyHeld(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Host.IsKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Host.IsKeyUp(KeyCode.Mouse0 + button);
        }

        // The axes of Unity's default input settings, from keys only (no smoothing).
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return Pair(KeyCode.LeftArrow, KeyCode.RightArrow) + Pair(KeyCode.A, KeyCode.D);
                case "Vertical":
                    return Pair(KeyCode.DownArrow, KeyCode.UpArrow) + Pair(KeyCode.S, KeyCode.W);
                case "Mouse ScrollWheel":
                    return Host.MouseScroll().y;
                // "Mouse X" and "Mouse Y" always give 0 in this stub, whereas Unity returns how
                // far the pointer moved since the last frame.
                case "Mouse X":
                case "Mouse Y":
                    return 0f;
                default:
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        public static bool GetButton(string buttonName)
        {
            switch (buttonName)
            {
                case "Submit":
                    return Host.IsKeyHeld(KeyCode.Return) || Host.IsKeyHeld(KeyCode.KeypadEnter);
                case "Cancel":
                    return Host.IsKeyHeld(KeyCode.Escape);
                case "Jump":
                    return Host.IsKeyHeld(KeyCode.Space);
                default:
                    throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            }
        }

        static float Pair(KeyCode negative, KeyCode positive)
        {
            return Mathf.Clamp((Host.IsKeyHeld(positive) ? 1f : 0f) - (Host.IsKeyHeld(negative) ? 1f : 0f), -1f, 1f);
        }

        // Unity's key names: "a", "1", "[1]", "[+]", "left shift", "escape", "f1", "mouse 0", ...
        static KeyCode KeyFromName(string name)
        {
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z')
                return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
                return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9')
                return KeyCode.Keypad0 + (n[1] - '0');
            if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 12)
                return KeyCode.F1 + (f - 1);
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int m) && m >= 0 && m <= 6)
                return KeyCode.Mouse0 + m;
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "return": return KeyCode.Return;
                case "enter": return KeyCode.KeypadEnter;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "[+]": return KeyCode.KeypadPlus;
                case "[-]": return KeyCode.KeypadMinus;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                default: throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
        }
    }
}
