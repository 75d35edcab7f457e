/*
 * Clickable, holdable marker for a map unit: it shows the squad's icon and colours, turns clicks
 * into selection calls on GameManager, and turns a held left button into a live path preview.
 * While the button is held, a path request goes out at most once per 0.35 s, and each result
 * replaces the drawn preview lines. On release, the end of the first line becomes the move target
 * for the selected units, or a scene interaction runs when released over a SceneTag. It also fades
 * the icon for disabled states and can shrink the tag away and restore it.
 */
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.utilities.pathfinding;
using Pathfinding;

namespace com.drarezo.operator112.units
{
	public class UnitTag : MonoBehaviour, IClickable, IHoldable
	{
		public bool selected;
		public Unit unit;
		public SpriteRenderer vehicleIconHolder;
		public SpriteRenderer vehicleBackground;
		public SpriteRenderer vehicleFrame;
		public SpriteRenderer disabledIcon;
		public UnitBar unitBar;
		public UnitColors unitColors;
		public GameObject SelectionFrame;
		public TagStacker TagStacker;

		public bool overlap;
		public bool showDisabled;

		private Color tmpColor;
		/// <summary>
		/// Countdown to the next path request while dragging. It starts at delayValue, so the first
		/// request fires only after 0.35 s of holding (about 21 frames at 60 fps) and then once per
		/// 0.35 s.
		/// </summary>
		private float delayForCreatePath = 0.35f;
		private const float delayValue = 0.35f;
		/// <summary>
		/// Set when a path request is sent and cleared on release, so a path result that arrives
		/// after release draws nothing.
		/// </summary>
		private bool canDrawLine;
		/// <summary>
		/// Radio tooltip position saved by MinimalizeRoutine and restored by Maximize; it stays
		/// null until the first minimise.
		/// </summary>
		private Vector3? radioPosition;

		List<PathLineFactory.PathLine> pathLines = new List<PathLineFactory.PathLine>();

		#region Unit Animation

		private static int CLICKED_ANIM = Animator.StringToHash("clicked");
		#endregion

		private void Start()
		{
			// The tag sits under its Unit in the hierarchy, and the rest of the setup reads the
			// squad through this reference.
			unit = GetComponentInParent<Unit>();

			vehicleIconHolder.sprite = unit.Squad.VehicleIcon;

			unitBar.SetupCellsForUnit(unit.Squad);

			vehicleBackground.color = UnitColors.GetColor(unitColors, unit.Squad.Type);
			vehicleFrame.color = Color.white;
		}

		#region Input
		public void LeftMouseButtonClick()
		{
			// With the multi-select key held, a click toggles this unit in the current selection;
			// otherwise it selects the unit through SelectUnit.
			if (SelectionManager.IsHoldsKeyToSelect())
			{
				if (selected)
				{
					selected = false;
					GameManager.instance.DeselectUnit(unit);
				}
				else
				{
					selected = true;
					GameManager.instance.SelectUnitWithoutDeselect(unit, true);
				}

			}
			else
			{
				selected = true;
				GameManager.instance.SelectUnit(unit, null, true);
			}
		}

		public void RightMouseButtonClick()
		{
			GameManager.instance.userInput.MapRmbClick();
		}

		public float GetOrder()
		{
			// Ordering value for the input system: a constant 100 plus world z, so among tags a
			// larger z gives a larger value.
			return 100f + transform.position.z;
		}

		public void MouseOver()
		{
			if (SelectionFrame != null)
			{
				SelectionFrame.SetActive(true);
			}
			// The disabled icon appears only on hover, and only while a disabled state set by
			// ReduceAlpha is active.
			disabledIcon.enabled = showDisabled;
			TagStacker.IsHighlighted = true;
			TagStacker.UpdateHighlight();
		}

		public void MouseOut()
		{
			if (SelectionFrame != null)
			{
				SelectionFrame.SetActive(false);
			}
			disabledIcon.enabled = false;
			TagStacker.IsHighlighted = false;
			TagStacker.UpdateHighlight();
		}
		#endregion

		public void ReduceAlpha(bool isWeather)
		{
			// Unity's overloaded equality makes this true for a destroyed component, so calls on a
			// destroyed tag do nothing.
			if (this == null)
				return;

			// Cancels a fade that is still running so the new target alpha wins; this stops every
			// other coroutine on this component as well.
			StopAllCoroutines();

			disabledIcon.sprite = (!isWeather) ? this.unitColors.def : this.unitColors.weather;
			showDisabled = true;

			// Coroutines cannot run on an inactive object, so the fade is skipped and only a
			// warning is logged; showDisabled and the sprite are still updated.
			if (isActiveAndEnabled)
				StartCoroutine(SetColor(0.4f));
			else
				Debug.LogWarning("Preventym Coroutine couldn't be started");

		}
		public void RestoreAlpha()
		{
			if (this == null)
				return;

			StopAllCoroutines();
			showDisabled = false;

			if (isActiveAndEnabled)
				StartCoroutine(SetColor(1f));
			else
				Debug.LogWarning("Preventym Coroutine couldn't be started");
		}

		IEnumerator SetColor(float iconAlpha)
		{
			Color icon = vehicleIconHolder.color;
			icon.a = iconAlpha;

			float totalTime = 0;
			// The lerp factor is the elapsed time itself, reaching only about 0.5 by the end, so
			// the assignment after the loop snaps the colour to the exact target alpha.
			while (totalTime < 0.5f)
			{
				yield return null;
				totalTime += Time.deltaTime;
				vehicleIconHolder.color = Color.Lerp(vehicleIconHolder.color, icon, totalTime);
			}

			vehicleIconHolder.color = icon;
		}

		public void LeftMouseButtonHeld()
		{
			// Dragging with several units selected first calls SelectUnit for this unit before the
			// preview starts.
			if (GameManager.instance.selectedUnits.Count > 1)
			{
				GameManager.instance.SelectUnit(unit, null, false);
			}

			if (unit.IsDead) return;
			if (SelectionManager.instance.IsSelecting()) return;
			// No preview for a dead unit, during box selection, or when this unit is not in the
			// selection.
			if (!GameManager.instance.selectedUnits.Contains(unit)) return;

			GameCamera gameCamera = CameraManager.instance.GameCamera;

			// Projects the cursor into the world, using the camera's y position as the distance
			// from the camera.
			Vector3 target = gameCamera.Cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, gameCamera.Cam.transform.position.y));

			if ((delayForCreatePath -= Time.deltaTime) < 0.0f)
			{
				canDrawLine = true;
				Seeker seeker = unit.GetTaskExecuter().GetComponent<Seeker>();
				seeker.StartPath(transform.position, target, OnPathCompleted);
				delayForCreatePath = delayValue;
			}
		}

		private void OnPathCompleted(Path path)
		{
			DestroyPathLine();

			// Air units get a straight segment from the tag to the path's last point; ground units
			// get the full path.
			if (path.vectorPath.Count > 0 && canDrawLine)
			{
				if (unit.GetComponent<AirFollower>() != null)
				{
					pathLines.Add(PathLineFactory.CreateLine(new List<Vector3> { transform.position,
						path.vectorPath[path.vectorPath.Count - 1] }, "AirPathByDrag", PathLineFactory.PathLineType.OUTER,
						null, false));
				}
				else
					pathLines.Add(PathLineFactory.CreateLine(path.vectorPath, "GroundPathByDrag", PathLineFactory.PathLineType.OUTER,
						null, false));
			}
		}

		public void LeftMouseButtonReleased(IClickable underCursorObject)
		{
			if (pathLines.Count > 0)
			{
				// The destination is the end marker of the first preview line, that is, where the
				// latest path result ended.
				Vector3 destPosition = pathLines[0].lineEnding.transform.position;
				if (underCursorObject != null && underCursorObject is SceneTag)
				{
					(underCursorObject as SceneTag).scene.SceneInteraction.InteractBySquads((underCursorObject as SceneTag).scene);
				}
				else
				{

					GameManager.instance.SelectedUnitsMove(destPosition);
				}
			}
			// The preview is cleared and drawing disarmed on every release, even if no line was
			// drawn.
			DestroyPathLine();
			canDrawLine = false;
		}

		private void DestroyPathLine()
		{
			// Iterates backwards so that removing entries does not skip any.
			for (int i = pathLines.Count - 1; i >= 0; i--)
			{
				if (pathLines[i].lineEnding != null)
				{
					PrefabsDatabase.Despawn(pathLines[i].lineEnding);
				}
				Destroy(pathLines[i].lineRender.gameObject);
				pathLines.Remove(pathLines[i]);
			}
		}

		#region Minimalize
		public void Minimalize()
		{
			StartCoroutine(MinimalizeRoutine());
		}

		IEnumerator MinimalizeRoutine()
		{
			float progress = 0;

			radioPosition = unit.radioTooltip.transform.localPosition;
			// While minimised, the radio tooltip sits at half its saved height.
			unit.radioTooltip.transform.localPosition = new Vector3(radioPosition.Value.x, radioPosition.Value.y / 2, radioPosition.Value.z);

			while (progress < 0.25f)
			{
				progress += Time.deltaTime;
				// Scale falls from 1 toward about 0.5 over a quarter second (progress 0.25 gives 1
				// - 0.5 = 0.5) before the icon is hidden.
				float scale = 1 - (progress * 2);
				vehicleIconHolder.transform.parent.localScale = new Vector3(scale, scale, scale);
				yield return null;
			}

			unit.unitNameInStatusInfo.gameObject.SetActive(false);
			vehicleIconHolder.transform.parent.gameObject.SetActive(false);

			// Scale is reset after hiding so that Maximize shows the icon at full size.
			vehicleIconHolder.transform.parent.localScale = Vector3.one;
		}
		public void Maximize()
		{
			unit.unitNameInStatusInfo.gameObject.SetActive(true);
			vehicleIconHolder.transform.parent.gameObject.SetActive(true);
			if (radioPosition != null)
			{
				unit.radioTooltip.transform.localPosition = radioPosition.Value;
			}
		}
		#endregion

	}
}
