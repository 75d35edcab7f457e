/*
 * Polls each frame whether the mouse is over either rect and fires enter or exit callbacks only on
 * transitions between the two states.
 */
using System;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    public class SetActiveOnHoverCondishion : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private RectTransform rectTransformHelper;
        [SerializeField] private GameObject[] elements;
        private bool activeEnterExit;
        /// <summary>
        /// Set through MyInit; both callbacks may be null and are then skipped.
        /// </summary>
        private Action actionEnter;

        private Action actionExit;
        /// <summary>
        /// When set, exiting keeps the callbacks armed; otherwise one exit disarms them until
        /// SetActiveEnterExit(true) is called again.
        /// </summary>
        [SerializeField] private bool activeEnterExitNotSettingOnFalse;
        private bool enter;

        public void MyInit(Action _actionEnter, Action _actionExit)
        {
            actionEnter = _actionEnter;
            actionExit = _actionExit;
        }

        public void SetActiveEnterExit(bool _activeEnterExit)
        {
            activeEnterExit = _activeEnterExit;
        }

        /// <summary>
        /// Callbacks fire only while armed through SetActiveEnterExit; the enter flag in Update
        /// still changes either way.
        /// </summary>
        void OnEnterAction()
        {
            if (activeEnterExit)
            {
                if (actionEnter != null)
                {
                    actionEnter();
                }

                activeEnterExit = true;
            }
        }

        void OnExitAction()
        {
            if (activeEnterExit)
            {
                if (actionExit != null)
                {
                    actionExit();
                }

                if (!activeEnterExitNotSettingOnFalse)
                {
                    activeEnterExit = false;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The helper rect widens the hover area, so moving between the two rects produces no
            // exit.
            if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition)
                || RectTransformUtility.RectangleContainsScreenPoint(rectTransformHelper, Input.mousePosition))
            {
                if (!enter)
                {
                    enter = true;
                    OnEnterAction();
                }
            }
            else if (enter)
            {
                enter = false;
                OnExitAction();
            }
        }
    }
}
