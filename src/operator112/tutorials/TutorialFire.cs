/*
 * Runs the fire tutorial. On start it locks incident generation and launches a side coroutine that
 * feeds fuel to burning tiles until the fire reaches a configured size. That coroutine then
 * freezes spreading until the fire incident is gone. Execute waits for a fire incident, flies the
 * camera above its first scene, pauses, and walks the player through a start prompt and the wind
 * panel before resuming. Abort and TaskEnded share one cleanup that undoes the spreading freeze
 * and the generation lock and stops every coroutine on this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.units;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.tutorials {
	
	public class TutorialFire : GenericTutorial {
		
		[SerializeField] private RectTransform windDirectionPanel;

		private Transform extinguishingTile;

		private bool unitStartExtinguish;

		/// <summary>
		/// Read afresh from the fire grid on each access, so counts seen in the spread loop include
		/// tiles that caught fire in earlier frames.
		/// </summary>
		private List<Vector2Int> burningTiles =>
			GameManager.instance.GridsParent.FireGrid.BurningTiles;
    
		public override string Id => "TutorialManager.TUTORIAL_FIRE";
    
		public override void TaskStarted() {
			base.TaskStarted();
			// Runs as a separate coroutine beside Execute; only StopAllCoroutines in the cleanup
			// ends it early.
			StartCoroutine(WaitForFireSpread());
			IncidentSpawner.LockGenerationAllIncidents();
		}

		public override void Abort() {
			FinishFireTutorial();
		}

		public override void TaskEnded() {
			FinishFireTutorial();
		}

		/// <summary>
		/// Re-enabling spreading here matters because the spread coroutine may have frozen it and
		/// then been stopped before its own reset ran.
		/// </summary>
		private void FinishFireTutorial() {
			GameManager.instance.GridsParent.FireGrid.FireSpreadingStopped = false;
			IncidentSpawner.UnlockGenerationAllIncidents();
			StopAllCoroutines();
		}

		public override IEnumerator Execute() {
			// Polls once per frame until the fire grid reports a fire incident, so nothing below
			// runs before one exists.
			while (GameManager.instance.GridsParent.FireGrid.lastFireIncident == null)
				yield return null;

			Scene fireScene = GameManager.instance.GridsParent.FireGrid.lastFireIncident.scenes[0];
			Vector3 firePosition = fireScene.transform.position;

			// Keeps the scene's x and z and uses the configured fire zoom value as the camera
			// height.
			Vector3 fireScenePos = new Vector3(firePosition.x,
				Config.instance.devConfig.tutorialConfig.zoomForFire, fireScene.transform.position.z);
			
			yield return CameraManager.instance.GameCamera.MoveTo(fireScenePos, false);
			
			// Pauses only after the camera has arrived, so the fire stays unchanged while the
			// prompts are shown.
			TimeController.PauseGame();
			yield return new ClickConfirmButtonTask(this, "start", TutorialPanelScreenPositions.LEFT);
			yield return FocusOnWindPanel();
			TimeController.UnPauseGame();
		}

		private IEnumerator FocusOnWindPanel() {
			TutorialManager.instance.SetTutorialOption("wind", this, TutorialPanelScreenPositions.LEFT);
			yield return new FocusOnRect(windDirectionPanel, FocusOnRect.FocusType.CIRCLE, true, null, null);
			TutorialManager.instance.ZoomOff();
		}

		private IEnumerator WaitForFireSpread() {
			// Amount of fuel added to every burning tile on each frame of the spread loop.
			const int size = 10;

			// Checked once per frame: with a target of 20 and 4 burning tiles, each tile gets 10
			// fuel that frame and the loop repeats until at least 20 tiles burn; if that count is
			// never reached, the loop only ends through the cleanup.
			while (burningTiles.Count < Config.instance.devConfig.tutorialConfig.tutorialFireSize)
			{
				for (int i = 0; i < burningTiles.Count; i++)
				{
					var tile = burningTiles[i];
					GameManager.instance.GridsParent.FireGrid.AddFuel(tile, size);
				}

				yield return null;
			}

			// Freezes the fire at the target size and keeps it frozen until the incident is
			// cleared, then turns spreading back on.
			GameManager.instance.GridsParent.FireGrid.FireSpreadingStopped = true;
			yield return WaitForFireExtinguish();
		}

		private IEnumerator WaitForFireExtinguish() {
			while (GameManager.instance.GridsParent.FireGrid.lastFireIncident != null)
				yield return null;

			GameManager.instance.GridsParent.FireGrid.FireSpreadingStopped = false;
		}

		private IEnumerator SendUnitNextToFire() {
			var unit = GameManager.instance.GetFirstUnitOfType(ManagementObject.ObjectType.FIRE);
			var mapObject = unit.tag.vehicleBackground.transform;
			TutorialManager.instance.SetTutorialOption("select_unit", this,
				TutorialManager.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.LEFT,
					mapObject));
			yield return TutorialManager.instance.FocusOnMapElement(mapObject, PointerEventData.InputButton.Left,
				() => {
					GameManager.instance.SelectUnit(unit);
				}, true);
			TutorialManager.instance.SetTutorialOption("send_unit", this,
				TutorialManager.instance.GetPositionForTutorialWindow(TutorialPanelScreenPositions.LEFT,
					extinguishingTile));
			yield return TutorialManager.instance.FocusOnMapElement(extinguishingTile, PointerEventData.InputButton.Right,
				() => {
					SendUnit(unit, extinguishingTile.transform.position);
				}, true);
			TutorialManager.instance.ZoomOff();
			TutorialManager.instance.SetTutorialOption("unit_moves", this, TutorialPanelScreenPositions.LEFT);
			while (Vector3.Distance(unit.transform.position, extinguishingTile.transform.position) > 0.1f)
				yield return null;
			TimeController.PauseGame();
			TutorialManager.instance.SkipCurrentTutorialState(null, true);
		}

		private void SendUnit(Unit unit, Vector3 position) {
			TimeController.UnPauseGame();
			unit.MoveToPosition(position, true);
		}

		/// <summary>
		/// Only the wind panel reference is validated.
		/// </summary>
		public override void CheckAssertions() {
			CheckObject(windDirectionPanel);
		}
	}
}
