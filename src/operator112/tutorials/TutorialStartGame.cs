using System.Collections;
using com.drarezo.operator112.managers;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Extended tutorial panel that presents details for the game setup: documents that must be near the player and the start game task
    /// </summary>
    public class TutorialStartGame : GenericTutorial
    {
        [SerializeField]
        private Button startButton;

        public override string Id
        {
            get
            {
                return "TutorialManager.TUTORIAL_START_GAME";
            }
        }

        public override void Abort()
        {
        }


        public override void CheckAssertions()
        {
            CheckObject(startButton);
        }

        public override IEnumerator Execute()
        {
            // The confirm button is hidden so the step moves on through the start button focus
            // rather than a confirm click.
            MonoBehaviourSingleton<TutorialManager>.instance.SetStateConfirmButton(false);
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("startButton", this, TutorialPanelScreenPositions.RIGHT);
            yield return new FocusOnRect(startButton, FocusOnRect.FocusType.RECT);
        }

        public override void TaskEnded()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.ZoomOff();
        }
    }
}
