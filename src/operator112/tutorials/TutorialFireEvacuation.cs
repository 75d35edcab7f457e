/*
 * Guides the player to an evacuation incident. The camera flies over the first scene of the latest
 * evacuation incident at the configured fire zoom height, and the game pauses. A panel beside the
 * scene asks for a left click, which is forwarded to that scene's OnClick, and then the game
 * resumes. Aborting or ending only turns the zoom off.
 */
using System.Collections;
using UnityEngine.EventSystems;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.tutorials {
	public class TutorialFireEvacuation : GenericTutorial {
		
		
		public override string Id => "TutorialManager.TUTORIAL_EVACUATION";
		
		public override void Abort() {
			TutorialManager.instance.ZoomOff();
		}

		public override void TaskEnded() {
			TutorialManager.instance.ZoomOff();
		}
		
		public override void CheckAssertions() {
		}
		
		public override IEnumerator Execute() {
			// Read once without waiting, so an evacuation incident must already exist when Execute
			// starts, or this access throws.
			var evacuationScene = GameManager.instance.GridsParent.FireGrid.lastEvacuationIncident.scenes[0];
			var ePosition = evacuationScene.transform.position;

			var evacuationScenePos = new UnityEngine.Vector3(
				ePosition.x,
				Config.instance.devConfig.tutorialConfig.zoomForFire, 
				ePosition.z);
			
			yield return CameraManager.instance.GameCamera.MoveTo(evacuationScenePos, false);
			TimeController.PauseGame();
			TutorialManager.instance.SetTutorialOption("evacuation", this,
				TutorialManager.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.LEFT,
					evacuationScene.transform));
			yield return TutorialManager.instance.FocusOnMapElement(evacuationScene.transform,
				PointerEventData.InputButton.Left, evacuationScene.OnClick, false);
			TimeController.UnPauseGame();
		}
	}
}
