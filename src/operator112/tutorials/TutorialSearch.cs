/*
 * Runs the search tutorial over the first scene of the game's active search. Execute moves the
 * camera above that scene, pauses the game, walks through five confirm-button steps and then
 * unpauses. gamePaused records whether this tutorial currently holds the pause, so Abort unpauses
 * only in that case. Abort also turns the overlay raycasts back on and resets the cell times of
 * the search scene when a search with at least one scene still exists.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.tutorials
{
	/// <summary>
	/// Extended tutorial panel that presents details for the search task: team movement and scene search operations.
    /// </summary>
    public class TutorialSearch : GenericTutorial
    {
        private bool sendedToCell;

        /// <summary>
        /// Set just after PauseGame in Execute and cleared before each UnPauseGame call, here or in
        /// Abort.
        /// </summary>
        private bool gamePaused;

        public override string Id
        {
            get
            {
				return "TutorialManager.TUTORIAL_SEARCH";
            }
        }

		/// <summary>
		/// Reads the active search's scene list on every access, so it needs an active search with
		/// at least one scene.
		/// </summary>
		private Scene searchScene
		{
			get
			{
				return MonoBehaviourSingleton<GameManager>.instance.activeSearch.GetScenes()[0];
			}
		}

        public override void Abort()
        {
            MonoBehaviourSingleton<TutorialManager>.instance.SetOverlayRaycastState(true);
            if (gamePaused)
            {
                gamePaused = false;
                TimeController.UnPauseGame();
            }
            var activeSearch = MonoBehaviourSingleton<GameManager>.instance.activeSearch;
            // Checks are done in order, so GetScenes is not called on a null search and
            // searchScene is read only when the list is not empty.
            if (activeSearch != null && activeSearch.GetScenes().Any() && searchScene)
            {
                searchScene.search.SetDefaultTimeForCells();
            }
        }

        public override void TaskEnded()
        {
        }

        public override IEnumerator Execute()
        {
            Vector3 camPositionForSearch = searchScene.transform.position;
            // A configured value above -1 sets the camera height directly; otherwise the height
            // comes from the scene's search area.
            if (Config.instance.devConfig.tutorialConfig.zoomForSeach > -1)
            {
                camPositionForSearch.y = Config.instance.devConfig.tutorialConfig.zoomForSeach;
            }
            else
            {
                // Example: a search area of 4 gives 5.75, and 8.5 gives 10.25; any area of 9 or
                // more gives 10.
                camPositionForSearch.y = (searchScene.IncidentScene.searchArea < 9f) ? searchScene.IncidentScene.searchArea + 1.75f : 10f;
            }

            // The camera move finishes before the game is paused.
            yield return MonoBehaviourSingleton<CameraManager>.instance.GameCamera.MoveTo(camPositionForSearch);
            TimeController.PauseGame();
            gamePaused = true;
            yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.RIGHT);
            yield return new ClickConfirmButtonTask(this, "send", TutorialPanelScreenPositions.RIGHT);
			// This is the only step that puts the panel on the left.
			yield return new ClickConfirmButtonTask(this, "manual_search", TutorialPanelScreenPositions.LEFT);
			yield return new ClickConfirmButtonTask(this, "stay", TutorialPanelScreenPositions.RIGHT);
			yield return new ClickConfirmButtonTask(this, "found", TutorialPanelScreenPositions.RIGHT);

			// Game time is unpaused when Execute runs to the end, or by Abort if aborted while paused.
			gamePaused = false;
			TimeController.UnPauseGame();
        }

        public override void CheckAssertions()
        {
        }
    }
}
