/*
 * Gates keyboard queries behind one block flag, which BlockKeyInputByInputField raises for an
 * active input field. While the flag is set, every key helper returns false and GetAxis returns 0;
 * otherwise they defer to Unity's Input.
 */
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.managers_
{
    public static class InputManager
    {
        private const string HORIZONTAL_AXIS = "Horizontal";
        private const string VERTICAL_AXIS = "Vertical";
        /// <summary>
        /// A plain flag, not a count: one UnlockKeyInput clears it, however many blocks came
        /// before.
        /// </summary>
        private static bool _blockKeyInput;

        public static bool BlockKeyInput => _blockKeyInput;

        public static void BlockKeyInputByInputField(TMP_InputField inputField)
        {
            if (_blockKeyInput)
            {
                Debug.LogWarning("Key input was already blocked");
            }

            // A null or inactive field leaves the flag as it was.
            if (inputField != null && inputField.isActiveAndEnabled)
            {
                Debug.LogFormat("Blocked InGame key input by {0}", inputField.name);
                _blockKeyInput = true;
            }
        }

        public static void UnlockKeyInput()
        {
            if (!_blockKeyInput)
            {
                Debug.LogWarning("Key input was already unlocked");
            }
            Debug.Log("Unlocked InGame key input");
            _blockKeyInput = false;
        }

        public static bool GetKey(string name)
        {
            return !_blockKeyInput && Input.GetKey(name);
        }

        public static bool GetKey(KeyCode key)
        {
            return !_blockKeyInput && Input.GetKey(key);
        }

        /// <summary>
        /// Casts the integer to KeyCode and goes through the same block check.
        /// </summary>
        public static bool GetKey(int key)
        {
            return GetKey((KeyCode)key);
        }

        public static bool GetKeyDown(string name)
        {
            return !_blockKeyInput && Input.GetKeyDown(name);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return !_blockKeyInput && Input.GetKeyDown(key);
        }

        public static bool GetKeyDown(int key)
        {
            return GetKeyDown((KeyCode)key);
        }
        
        /// <summary>
        /// A wins over D: holding both gives -1, and holding neither gives 0.
        /// </summary>
        public static float GetAxisHorizontal()
        {
            if (GetKey(KeyCode.A))
            {
                return -(1.0f);
            }
            if (GetKey(KeyCode.D))
            {
                return 1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// S wins over W when both are held.
        /// </summary>
        public static float GetAxisVertical()
        {
            if (GetKey(KeyCode.S))
            {
                return -(1.0f);
            }

            if (GetKey(KeyCode.W))
            {
                return 1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// Unlike the two methods above, this reads an axis as configured in Unity's input settings
        /// rather than fixed WASD keys.
        /// </summary>
        public static float GetAxis(string axis)
        {
            if (_blockKeyInput)
            {
                return 0.0f;
            }
            return Input.GetAxis(axis);
        }
    }
}
