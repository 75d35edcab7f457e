/*
 * Wires the assigned button to ButtonAction on Start; subclasses override the empty ButtonAction
 * to react to clicks.
 */
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
    public class Label : MonoBehaviour
    {
        public Button button;

        protected virtual void Start()
        {
            ButtonAssignment.Assign(button, ButtonAction);
        }

        protected virtual void ButtonAction()
        {
        }
    }
}
