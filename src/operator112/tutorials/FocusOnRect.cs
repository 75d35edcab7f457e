using System.Collections;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.util;
using com.drarezo.worldmaker.builder;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Task that highlights a rect (either with a round or a rectangular shape).
    /// Also it finishes the task on button click, so it is useful to highlight buttons.
    /// </summary>
    public class FocusOnRect : ITask
    {
        private RectTransform rect;
        private Button button;
        private bool isFinished;
        private bool showConfirmButton;
        private Transform followedObj;
        private FocusType focusType;
        
        public enum FocusType
        {
            CIRCLE,
            RECT
        }
        
        /// <summary>
        /// Creates FocusOnRect for a button without confirm button
        /// </summary>
        /// <param name="button"></param>
        /// <param name="focusType"></param>
        public FocusOnRect(Button button, FocusType focusType) : this(button.GetComponent<RectTransform>(), focusType,false, button, null)
        {

        }

        /// <summary>
        /// Create FocusOnRect with optional parameters
        /// </summary>
        /// <param name="rect">Rectangle to render</param>
        /// <param name="showConfirmButton">Whether to show "next/confirm/ok" button</param>
        /// <param name="button">Button to handle click on (also used to dectect click)</param>
        /// <param name="followObj">Object to follow using this UI</param>
        /// <param name="focusType">Shape of focused UI</param>
        public FocusOnRect(RectTransform rect, FocusType focusType, bool showConfirmButton = false, Button button = null, Transform followObj = null)
        {
            this.rect = rect;
            this.button = button;
            this.focusType = focusType;
            this.showConfirmButton = showConfirmButton;
            this.followedObj = followObj;
        }
        
        public bool CheckExecutionConditions()
        {
            return true;
        }

        /// <summary>
        /// Highlights the rect with the chosen shape, then refreshes its position every frame so it
        /// follows moving UI or followedObj.
        /// </summary>
        public IEnumerator Execute()
        {
            switch (focusType)
            {
                case FocusType.RECT:
                {
                    MonoBehaviourSingleton<TutorialManager>.instance.HighlightRectRect(rect);
                    break;
                }
                case FocusType.CIRCLE:
                {
                    MonoBehaviourSingleton<TutorialManager>.instance.HighlightRectRound(rect);
                        break;
                }
            }

            // The pulse is shown only when the player must click the target itself rather than a
            // confirm button.
            MonoBehaviourSingleton<TutorialManager>.instance.ShowPulse = !showConfirmButton;

            while (!isFinished)
            {
                // The rect may be destroyed while the task runs; then the highlight just stops
                // updating.
                if (rect != null)
                {
                    MonoBehaviourSingleton<TutorialManager>.instance.UpdateRect(rect, this.focusType, this.followedObj);
                }
                
                yield return null;
            }
            
            yield return null;
        }

        public void Abort()
        {
            FinishTask();
        }

        public void TaskEnded()
        {
            FinishTask();
        }

        private void FinishTask()
        {
            // Unsubscribing here keeps a finished task from reacting to later clicks; Abort and
            // TaskEnded share this path.
            MonoBehaviourSingleton<TutorialManager>.instance.PointerClickHandler -= HandleClick;
            isFinished = true;
            MonoBehaviourSingleton<TutorialManager>.instance.ShowPulse = false;
        }

        /// <summary>
        /// Subscribes to tutorial clicks; each start must be matched by FinishTask, or HandleClick
        /// stays registered.
        /// </summary>
        public void TaskStarted()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.PointerClickHandler += HandleClick;
            
            isFinished = false;
            // A global dev setting can force the confirm button even when this task didn't ask for
            // one.
            if (showConfirmButton || Config.instance.devConfig.tutorialConfig.alwaysUseConfirmButtons)
            {
                MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
            }   
        }

        /// <summary>
        /// Handles mouse clicks inside the rect by finishing the task with
        /// <see cref="TutorialManager.SkipCurrentTutorialState"/>
        /// and then invoking the onclick callback of specified button
        /// </summary>
        /// <param name="eventData"></param>
        public void HandleClick(PointerEventData eventData)
        {
            Vector3[] cornersInWorldSpace = new Vector3[4];
            rect.GetWorldCorners(cornersInWorldSpace);
            
            // Uses the screen-space bounding box of the rect's corners, so a click inside the box
            // but outside a round highlight still counts. Without a button, clicks never finish
            // the task.
            if (Utils.GetAABB(cornersInWorldSpace).Contains(eventData.position) && button != null)
            {
                // The tutorial state is skipped before the button's handler runs, so the handler
                // sees the tutorial already moved on.
                MonoBehaviourSingleton<TutorialManager>.instance.SkipCurrentTutorialState(null, true);
                if (button.onClick != null)
                {
                    button.onClick.Invoke();
                }
                else
                {
                    Debug.LogWarningFormat("Button {0} has no onClick handler", this.button.name);
                }
            }
        }
    }
}
