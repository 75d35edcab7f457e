/*
 * Blocks a tutorial step until it is finished by TaskEnded or Abort. Constructing the task sets
 * the tutorial text option and turns the tutorial background on. TaskStarted clears the finished
 * flag and shows the confirm button. Execute then yields once per step until the flag is set.
 * TaskEnded and Abort both run FinishTask, which sets the flag and turns the background off again.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.tasks;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Waits until the user clicks the confirm button
    /// </summary>
    public class ClickConfirmButtonTask : ITask
    {
        /// <summary>
        /// Cleared by TaskStarted and set by FinishTask; Execute polls it, so TaskStarted must run
        /// before Execute for the wait to happen at all.
        /// </summary>
        private bool isFinished;

        public ClickConfirmButtonTask(GenericTutorial owner, string tutorialOption, TutorialPanelScreenPositions panelPos)
        {
            // This runs at construction, so the text and background appear as soon as a tutorial
            // creates the task, before TaskStarted is called.
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption(tutorialOption, owner, panelPos);
            MonoBehaviourSingleton<TutorialManager>.instance.SetupBackground(true);
        }

        public bool CheckExecutionConditions()
        {
            return true;
        }

        public IEnumerator Execute()
        {
            // If FinishTask has already run, the first check fails and the enumerator ends without
            // yielding.
            while (!isFinished)
            {
                yield return null;
            }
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
            isFinished = true;
            // Undoes the SetupBackground(true) from the constructor, whether the step ended
            // normally or was aborted.
            MonoBehaviourSingleton<TutorialManager>.instance.SetupBackground(false);
        }

        public void TaskStarted()
        {
            isFinished = false;
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(true);
        }
    }
}
