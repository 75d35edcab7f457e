/*
 * Introduces the shootout. TaskStarted locks the generation of all incidents and pauses the game
 * before Execute runs. Execute picks the first incident whose first scene has at least two
 * dangerous suspects, moves the camera over it at the configured zoom height, and then focuses a
 * circle on that scene's pulse outline while showing the "start" text. Abort and TaskEnded both
 * turn camera movement back on if it was disabled. Nothing in this class unlocks incident
 * generation or unpauses the game.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.tutorials
{
	/// <summary>
	/// Extended tutorial panel that presents details for the shootout task, buy reinforcements and manage ariving units
	/// </summary>
	public class TutorialShootout : GenericTutorial
    {
        [SerializeField]
        private Button expandUnitsBtn;
        [SerializeField]
        private Button reinforcementsBtn;
        [SerializeField]
        private Animator unitsPanelAnimator;

        public override string Id
        {
            get
            {
                return "TutorialManager.TUTORIAL_SHOOTOUT";
            }
        }

        public override void TaskStarted()
        {
            // Base setup runs before generation is locked and the game is paused.
            base.TaskStarted();

            IncidentSpawner.LockGenerationAllIncidents();
            TimeController.PauseGame();
        }

        public override IEnumerator Execute()
        {
            // List.Find returns the first match in list order, so with incidents of 1 and then 3
            // suspects the second one is used; if no incident has 2 or more suspects, Find returns
            // null and reading scenes fails.
            Scene shooutoutScene = MonoBehaviourSingleton<GameManager>.instance.incidentList.Find(x => x.scenes[0].IncidentScene.DangerousSuspects >= 2u).scenes[0];

            // Keeps the scene's x and z and takes the height from config.
            yield return MonoBehaviourSingleton<CameraManager>.instance.GameCamera.MoveTo(new Vector3(shooutoutScene.transform.position.x, Config.instance.devConfig.tutorialConfig.zoomForShootout, shooutoutScene.transform.position.z));

            var mapElement = shooutoutScene.tag.pulseOutline.transform;
            // The window position comes from the manager, based on RIGHT and the outline's
            // transform, instead of being fixed.
            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialOption("start", this, MonoBehaviourSingleton<TutorialManager>.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.RIGHT, mapElement));
            yield return MonoBehaviourSingleton<TutorialManager>.instance.FocusOnMapElement(mapElement, FocusOnRect.FocusType.CIRCLE);
        }

        public override void CheckAssertions()
        {
            CheckObject(expandUnitsBtn);
            CheckObject(reinforcementsBtn);
            CheckObject(unitsPanelAnimator);
        }

        public override void Abort()
        {
            FinishTutorial();
        }

        public override void TaskEnded()
        {
            FinishTutorial();
        }

        /// <summary>
        /// Shared by Abort and TaskEnded, so camera movement is turned back on either way.
        /// </summary>
        private void FinishTutorial()
        {
            // DisableMoving is written only when it is true.
            if (MonoBehaviourSingleton<CameraManager>.instance.GameCamera.DisableMoving)
            {
				MonoBehaviourSingleton<CameraManager>.instance.GameCamera.DisableMoving = false;
            }
        }
    }
}
