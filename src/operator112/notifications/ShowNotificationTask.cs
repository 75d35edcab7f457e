/*
 * A single queued notification. TaskStarted fills in the popup and shows it. Execute then waits
 * until TaskEnded or Abort marks the task finished, or until the auto-quit time runs out.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.tasks;
using UnityEngine;

namespace com.drarezo.operator112.notifications
{
    public class ShowNotificationTask : ITask
    {
        private bool isFinished;
        /// <summary>
        /// Seconds before the task finishes by itself; 0 or less keeps it open until it is ended.
        /// </summary>
        private float autoQuitTime;
        private NotificationMessage type;
        private string text;
        
        public ShowNotificationTask(string text, NotificationMessage type, float autoQuitTime = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogError("ShowNotificationTask string.IsNullOrEmpty(text)");
            }
            this.text = text;
            this.autoQuitTime = autoQuitTime;
            this.type = type;
        }
        
        public IEnumerator Execute()
        {
            float timeSinceStart = 0;
            while (!isFinished)
            {
                // Yields before checking, so the task lasts at least one frame. E.g. with
                // autoQuitTime 2 at 60 fps, it finishes after about 120 frames of accumulated
                // deltaTime.
                yield return null;
                if (autoQuitTime > 0.0f)
                {
                    timeSinceStart += Time.deltaTime;
                    if (timeSinceStart >= autoQuitTime)
                    {
                        isFinished = true;
                        yield break;
                    }
                }
            }
        }

        public void TaskStarted()
        {
            // Reset here so the task can run again after an earlier finish.
            isFinished = false;
            Notifications.instance.DisplayUI(text);
            Notifications.instance.SetBackgroundColor(type.color);
            Notifications.instance.SetIcon(type.sprite);
        }

        public void Abort()
        {
            TaskEnded();
        }

        public void TaskEnded()
        {
            isFinished = true;
            //No need to fade out UI if singleton instance is gone.
            if (Notifications.instance)
            {
                Notifications.instance.HideUI();
            }
        }

        public bool CheckExecutionConditions()
        {
            return true;
        }
    }
}
