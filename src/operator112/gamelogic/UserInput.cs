/*
 * Turns each frame's keyboard and mouse state into game actions, with HandleInput as the single
 * entry point. It first ends any expired double-click window. When key input is enabled and the
 * game is not stopped, it handles duty hotkeys, unit selection and camera movement, and then
 * Escape. It then handles the mouse even when key input is disabled. Mouse handling offers clicks
 * to the registered ClickHandlers first, then raycasts for the IClickable under the cursor, tracks
 * hover changes and dispatches presses and holds. The singleClick and timeForDoubleClick fields
 * are shared by every HandleClicks call to tell single clicks from double clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.drarezo.errorhandler;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.util;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.pathfinding;
using com.drarezo.utilities.SceneLoader;
using com.drarezo.worldmaker.data;

namespace com.drarezo.operator112.gamelogic
{
public class UserInput {
	
	/// <summary>
	/// Width in pixels of the screen border where the cursor scrolls the camera.
	/// </summary>
	private const float mouseBoundryX = 10, mouseBoundryY = 10;
	/// <summary>
	/// Real-time window in seconds during which WaitForSingleClick waits for the button to be
	/// released.
	/// </summary>
	private static float timeForSingleClick = 0.15f;
	/// <summary>
	/// Time.time of the last accepted first click; HandleInput clears singleClick once more than
	/// clickDelay has passed since then.
	/// </summary>
	private float timeForDoubleClick;
	private const float clickDelay = 0.2f;
	
	private bool singleClick = false;
	private bool moving = false;
	private float clickStart;

	public static bool keyInputEnabled = true;	//can be changed to false if text input is active ex. chat

	/// <summary>
	/// Reusable buffer for RaycastNonAlloc, so at most 25 hits are kept per ray and any further
	/// hits are dropped.
	/// </summary>
	private RaycastHit[] hits = new RaycastHit[25];
	private int hitsCount = 0;
	private List<IClickable> hittedObjects = new List<IClickable>();
	private IClickable hittedObject;
	/// <summary>
	/// Set when a left-button hold starts over an IHoldable and cleared only by
	/// InvokeHoldableObjLeftMouseButtonReleased.
	/// </summary>
	public IHoldable holdableObj { get; private set; }

	/// <summary>
	/// Rebound every frame, either to the object under the cursor or to the map click handlers.
	/// </summary>
	private System.Action LmbAction;
	private System.Action RmbAction;
	public IClickable objectOnCursor;

	/// <summary>
	/// Consulted in list order before any object or map click; a callback that returns true ends
	/// the rest of mouse handling for that frame.
	/// </summary>
	public List<IMapClickHandler> ClickHandlers = new List<IMapClickHandler>();

	/// <summary>
	/// Each value is set to -1, 0 or 1 from keys or screen edges, then scaled by keyboardSpeed
	/// before it reaches the camera.
	/// </summary>
	public float verticalMovement, horizontalMovement;

	/// <summary>
	/// Captured when UserInput is constructed; all later key-binding lookups go through this
	/// reference.
	/// </summary>
	private ControlsOptions controls = Config.instance.playerConfig.options.controls;

	/// <summary>
	/// When true, edge scrolling is off, and left-button release drives SceneTag and map actions.
	/// </summary>
	public static bool steamDeckStatic;

	public void HandleInput()
	{
		// Clears a pending first click after 0.2 s so the next click starts fresh; a click at
		// t=10.0 followed by one at t=10.3 gives two single clicks.
		if(singleClick && Time.time - timeForDoubleClick > clickDelay)
			singleClick = false;
		
		if (keyInputEnabled)
		{
			if (!SceneLoader.instance.GameStopped)
			{
				// The chain below is else-if, so at most one of these hotkeys fires per frame, and
				// an earlier key takes priority.
				if (GameManager.instance.GameMode == GameMode.DUTY)
				{
					HandleBtnAction();
					if (InputManager.GetKeyDown(controls.speed1))
						TimeController.SetTimeSpeed1();
					else if (InputManager.GetKeyDown(controls.speed2))
						TimeController.SetTimeSpeed2();
					else if (InputManager.GetKeyDown(controls.speed3))
						TimeController.SetTimeSpeed3();
					else if (InputManager.GetKeyDown(controls.speed4))
						TimeController.SetTimeSpeed4();
					else if (InputManager.GetKeyDown(controls.pause))
						TimeController.TogglePause();
					else if (InputManager.GetKeyDown(KeyCode.Escape))
					{
						//don't execute others if esc is pressed
					}
					else if (InputManager.GetKeyDown(KeyCode.M))
                        GameManager.instance.GridsParent.SearchGrids.ToggleMapGrid();
					else if (InputManager.GetKeyDown(KeyCode.F))
                    {
						// The fire grid toggles only when the debug grid is enabled in the dev
						// config.
						if (Config.instance.devConfig.bigFire.spawnDebugGrid)
                            GameManager.instance.GridsParent.FireGrid.ToggleState();
						else
							Debug.LogWarning("Fire debug grid was not enabled - set 'spawnDebugGrid' in config");
                    }
				}


				// Tab and digit selection work in any game mode. The digit result minus one is the
				// group index, so a return of 3 selects group 2.
				if (InputManager.GetKeyDown(KeyCode.Tab))
					GameManager.instance.SelectNextUnit(0);
				else if (SelectionManager.IsDigitKeyDown() > 0 && !SelectionManager.IsHoldsKeyToSelect())
					GameManager.instance.SelectUnitGroup(SelectionManager.IsDigitKeyDown() - 1);

				// The camera moves only when the camera manager and game camera exist and its Cam
				// is enabled.
				if (CameraManager.instance != null && CameraManager.instance.GameCamera != null && CameraManager.instance.GameCamera.Cam.enabled)
					HandleMovementInput();
			}

			// Escape toggles the pop-up even while the game is stopped, but not while a scene is
			// loading.
			if (InputManager.GetKeyDown(KeyCode.Escape) && !SceneLoader.instance.IsLoading)
			{
				SceneLoader.instance.ChangeEscPopUpState();
			}
		}

		// Runs even when keyInputEnabled is false.
		HandleMouseInput();
	}

	private void HandleBtnAction()
    {
		if (InputManager.GetKeyDown(controls.patrol))
        {
			GameManager.instance.InGameUI.selectedUnitPanel.ChangeStateOfPatrolForAllSelectedUnits();
		}
		else if (InputManager.GetKeyDown(controls.goToBase))
        {
			GameManager.instance.InGameUI.selectedUnitPanel.InvokeGoToBaseActionForAllSelectedUnits();

		}
		else if (InputManager.GetKeyDown(controls.goToAssignedPlace))
		{
			GameManager.instance.InGameUI.selectedUnitPanel.InvokeGoToAssignedPosActionForAllSelectedUnits();
		}
		else if(InputManager.GetKeyDown(controls.bossMode) && GameManager.instance.InGameUI.newIncidentsButtonsPanel.bossToggle.gameObject.activeInHierarchy)
        {
			var toggle = GameManager.instance.InGameUI.newIncidentsButtonsPanel.bossToggle;
			// The listeners are called with the flipped value before isOn itself is flipped.
			toggle.onValueChanged.Invoke(!toggle.isOn);
			toggle.isOn = !toggle.isOn;
		}
		else if (InputManager.GetKeyDown(controls.showManagement))
		{
			// The management key is ignored while a call window is active.
			if (GameManager.instance == null || GameManager.instance.incidentInfo.CallWindow.callActive)
				return;
			// Acts as a toggle: when the go-to-duty button is hidden, view-only mode opens;
			// otherwise play returns to duty.
			if (!ManagementController.instance.goToDuty.gameObject.activeInHierarchy)
				GameManager.instance.InGameUI.newIncidentsButtonsPanel.ViewOnlnyModeButtonOnClick();
			else
				ManagementController.instance.GoToDutyOnClick();
		}


	}

	/// <summary>
	/// Skipped while the duty summary overlay, the error UI or the Esc pop-up is showing. The
	/// fields are overwritten each frame, so the scaling does not build up.
	/// </summary>
	private void HandleMovementInput()
	{
		if(!IsMovementAllowed())
			return;

		HandleMovementInputWithMouseEdges();

		horizontalMovement *= controls.keyboardSpeed;
		verticalMovement *= controls.keyboardSpeed;
		
		CameraManager.instance.GameCamera.SetKeyboardMovement(horizontalMovement,verticalMovement);
	}
	
	private void HandleMovementInputWithMouseEdges()
	{
		if (steamDeckStatic)
        {
			HandleMovementInputOnlyKeyboard();
			return;
		}
		
		// A key or the cursor edge gives the direction, and up wins over down when both apply; a
		// cursor at y = Screen.height - 5 gives 1.
		if(InputManager.GetKey(controls.up) || Input.mousePosition.y > Screen.height - mouseBoundryY)
			verticalMovement = 1f;
		else if(InputManager.GetKey(controls.down) || Input.mousePosition.y < mouseBoundryY)
			verticalMovement = -1f;
		else
			verticalMovement = 0f;
		
		if(InputManager.GetKey(controls.left) || Input.mousePosition.x < mouseBoundryX)
			horizontalMovement = -1f;
		else if(InputManager.GetKey(controls.right) || Input.mousePosition.x > Screen.width - mouseBoundryX)
			horizontalMovement = 1f;
		else
			horizontalMovement = 0f;
	}
	
	/// <summary>
	/// Same mapping as the edge version but from keys only, used when steamDeckStatic is set.
	/// </summary>
	private void HandleMovementInputOnlyKeyboard()
	{
		if(InputManager.GetKey(controls.up))
			verticalMovement = 1f;
		else if(InputManager.GetKey(controls.down))
			verticalMovement = -1f;
		else
			verticalMovement = 0f;
		
		if(InputManager.GetKey(controls.left))
			horizontalMovement = -1f;
		else if(InputManager.GetKey(controls.right))
			horizontalMovement = 1f;
		else
			horizontalMovement = 0f;
	}

	private bool IsMovementAllowed()
	{
		if (DutySummary.instance.overlay.activeInHierarchy || ErrorHandler.instance.UiCanvas.gameObject.activeInHierarchy || SceneLoader.instance.IsEscActive())
			return false;

		return true;
	}

	/// <summary>
	/// True only in the frame where the left button is released while the pointer is not over UI.
	/// </summary>
	public bool WasMouseup { get { return wasMouseup; } }
	private bool wasMouseup;

	private void HandleMouseInput()
	{
		// Records whether the left button is down between its down and up events, for the Steam
		// Deck hold branch.
		if (Input.GetMouseButtonDown(0)) clickDownUpSteamDeck = true;
		if (Input.GetMouseButtonUp(0)) clickDownUpSteamDeck = false;

		if (Input.GetMouseButtonDown(1))
		{
			for (int i = 0; i < ClickHandlers.Count; i++)
			{
				bool stop = false;
				// HandleClicks runs exactly one of the two callbacks, and the single-click one
				// runs only if the ray hits something; stop records whether this handler consumed
				// the click.
				HandleClicks(v => stop = stop || ClickHandlers[i].OnRightClick(v), () => stop = stop || ClickHandlers[i].OnRightDoubleClick());
				if (stop)
					return;
			}
		}

		if (Input.GetMouseButtonDown(0))
		{
			for (int i = 0; i < ClickHandlers.Count; i++)
			{
				bool stop = false;
				HandleClicks(v => stop = stop || ClickHandlers[i].OnLeftClick(v), () => stop = stop || ClickHandlers[i].OnLeftDoubleClick());
				if (stop)
					return;
			}
		}

		// World interaction happens only when the pointer is not over a UI element of the
		// EventSystem.
		if (!EventSystem.current.IsPointerOverGameObject())
		{
			var objCursor = GetObjectOnCursor();
			if (objectOnCursor != objCursor)
			{
				// The Equals(null) check skips MouseOut on a Unity object that has been destroyed
				// but is still referenced.
				if (objectOnCursor != null && !objectOnCursor.Equals(null))
					objectOnCursor.MouseOut();
				if (objCursor != null)
					objCursor.MouseOver();
				objectOnCursor = objCursor;
				wasMouseup = false;
			}

			if (Input.GetMouseButtonUp(0))
				wasMouseup = true;
			else
				wasMouseup = false;

			if (objectOnCursor != null)
			{
				LmbAction = objectOnCursor.LeftMouseButtonClick;
				RmbAction = objectOnCursor.RightMouseButtonClick;

				// On Steam Deck, releasing over a SceneTag calls its LeftMouseButtonUp at once.
				if (steamDeckStatic && wasMouseup && objectOnCursor is SceneTag)
				{
					LmbAction = (objectOnCursor as SceneTag).LeftMouseButtonUp;
					LmbAction();
				}
			}
			else
			{
				LmbAction = MapLmbClick;
				RmbAction = MapRmbClick;

				// On Steam Deck, releasing on empty map issues the map right-click, unless
				// GameCamera.Moving3 is true.
				if(steamDeckStatic && wasMouseup && !CameraManager.instance.GameCamera.Moving3)
					RmbAction();
			}



			// Presses are dispatched here; the hold branch runs only in frames with no press.
			if (Input.GetMouseButtonDown(0))
			{
				LmbAction();
			}
			else if (Input.GetMouseButtonDown(1))
			{
				RmbAction();
			}
			else if (Input.GetMouseButton(0) || (steamDeckStatic && clickDownUpSteamDeck))
			{
				// A hold is captured only when none is active and no box selection is running.
				if (objectOnCursor is IHoldable && holdableObj == null && !SelectionManager.instance.IsSelecting())
				{
					holdableObj = (IHoldable)objectOnCursor;
				}

				if (holdableObj != null)
				{
					// Camera moving stays disabled until the release handler turns it back on.
					CameraManager.instance.GameCamera.DisableMoving = true;

					if (!steamDeckStatic)
					{
						// Off Steam Deck, held updates start only once the cursor leaves the held
						// object. On Steam Deck, a held SceneTag also updates while the cursor is
						// over it.
						if (objectOnCursor != holdableObj)
							holdableObj.LeftMouseButtonHeld();
					}
					else
					{
						if (objectOnCursor != holdableObj || holdableObj is SceneTag)
							holdableObj.LeftMouseButtonHeld();
					}
				}
				else if (Input.GetMouseButtonUp(0))
				{
					LmbAction();
				}
				else if (Input.GetMouseButtonUp(1))
				{
					RmbAction();
				}

			}

			// Release ends the hold and passes the object under the cursor, which may be null, as
			// the drop target.
			if (Input.GetMouseButtonUp(0))
			{
				InvokeHoldableObjLeftMouseButtonReleased();
			}
		}
		else
		{
			// With the pointer over UI, hover ends and the cursor object is cleared.
			if (objectOnCursor != null)
			{
				objectOnCursor.MouseOut();
				objectOnCursor = null;
			}

			if (Input.GetMouseButtonUp(0))
			{
				InvokeHoldableObjLeftMouseButtonReleased();
			}
		}
	}

	/// <summary>
	/// A request for CursorLockMode.None becomes Confined when screenMode is 1 or less. If the
	/// config access throws, the error is logged and None is kept.
	/// </summary>
	public static void SetCursorState(CursorLockMode cursorLockMode, bool cursorVisible = true)
	{
		if (cursorLockMode == CursorLockMode.None)
		{
			try
			{
				if (Config.instance.playerConfig.options.graphics.screenMode <= 1)
					cursorLockMode = CursorLockMode.Confined;
			}
			catch (Exception e)
			{
				Debug.LogError($"Config was null (?): {e}");
			}
		}

		Cursor.visible = cursorVisible;
		Cursor.lockState = cursorLockMode;
	}

	bool clickDownUpSteamDeck = false;

	/// <summary>
	/// The try block lets holdableObj be cleared and camera moving be re-enabled even if the
	/// release callback throws.
	/// </summary>
	private void InvokeHoldableObjLeftMouseButtonReleased()
	{
		if (holdableObj == null) return;

		try
		{
			holdableObj.LeftMouseButtonReleased(objectOnCursor);
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}

		holdableObj = null;
		CameraManager.instance.GameCamera.DisableMoving = false;
	}

	/// <summary>
	/// Only the first hitsCount entries of the buffer are read. From the clickables found, it takes
	/// the first of those AnyMinBy returns for the smallest GetOrder, or null when none qualify.
	/// </summary>
	private IClickable GetObjectOnCursor()
	{
		hitsCount = Physics.RaycastNonAlloc(CameraManager.instance.GameCamera.Cam.ScreenPointToRay(Input.mousePosition), hits);

		if(!hits.IsNullOrEmpty())
		{
			hittedObjects.Clear();
			for (int i = 0; i < hitsCount; i++)
			{
				hittedObject = hits[i].collider.GetComponent<IClickable>();
				if (hittedObject != null)
				{
					bool add = true;
					// On Steam Deck, colliders whose GameObject has an empty name are ignored,
					// unless ManagementUI is missing or shows districts or incident stats.
					if (steamDeckStatic && ManagementUI.instance != null && ManagementUI.instance.CurrentInfo != InfoType.DISTRICTS && ManagementUI.instance.CurrentInfo != InfoType.INCIDENTS_STATS && string.IsNullOrEmpty(hits[i].collider.gameObject.name))
						add = false;

					if (add)
					{
						hittedObjects.Add(hittedObject);
					}
				}
			}
			if (hittedObjects.Count > 0)
			{
				return hittedObjects.AnyMinBy(x => x.GetOrder()).FirstOrDefault();
			}
		}
		return null;
	}

	public void MapLmbClick()
	{
		// Runs on GameManager because UserInput is not a MonoBehaviour. The district is deselected
		// only if the button is released within 0.15 s.
		GameManager.instance.StartCoroutine(WaitForSingleClick(0, DeselectDistrict));
	}

	public void DeselectDistrict()
	{
		// Deselection happens only in management mode while the districts view is shown.
		if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
		{
			if (ManagementUI.instance.CurrentInfo == InfoType.DISTRICTS)
			{
				ManagementController.instance.SelectDistrict(null);
			}
		}
	}

	/// <summary>
	/// Resets path colours first. A single click moves the selected units (queued when Shift is
	/// held), and a double click sends them with sirens.
	/// </summary>
	public void MapRmbClick()
	{
		PathLineHolder.instance.ChangeAllPathColor(false);
		if (InputManager.GetKey(KeyCode.LeftShift) || InputManager.GetKey(KeyCode.RightShift))
			HandleClicks(GameManager.instance.SelectedUnitsQueuedMove, GameManager.instance.SelectedUnitsSirenMove);
		else
			HandleClicks(GameManager.instance.SelectedUnitsMove, GameManager.instance.SelectedUnitsSirenMove);
	}

	/// <summary>
	/// The first call marks a pending click and acts on the ray hit point. A second call before
	/// HandleInput clears the flag counts as a double click and does no raycast. For example, right
	/// clicks at t=5.00 and t=5.15 give a move and then a siren move.
	/// </summary>
	private void HandleClicks(System.Action<Vector3> onSingleClick, System.Action onDoubleClick)
	{
		if(!singleClick)
		{
			singleClick = true;

			timeForDoubleClick = Time.time;

			if (Physics.Raycast(CameraManager.instance.GameCamera.Cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity))
				onSingleClick(hit.point);
		}
		else
		{
			singleClick = false;
			if(onDoubleClick != null)
				onDoubleClick();
		}
	}

	/// <summary>
	/// Uses realtimeSinceStartup, so pause and time speed do not stretch the window. It checks once
	/// per frame and runs the action at most once; if there is no release in time, nothing happens.
	/// </summary>
	public IEnumerator WaitForSingleClick(int button, System.Action action)
	{
		float start = Time.realtimeSinceStartup;
		
		while(Time.realtimeSinceStartup - start < timeForSingleClick)
		{
			if(Input.GetMouseButtonUp(button))
			{
				action();
				break;
			}
			
			yield return null;
		}
	}

    /// <summary>
    /// Flips a static flag on GameCamera, so the change affects every camera that reads it.
    /// </summary>
    public static void ToggleScrollWheel()
    {
		GameCamera.mouseScrollWheelActive = !GameCamera.mouseScrollWheelActive;
	}

	public static void SetScrollWheelState(bool state)
	{
		GameCamera.mouseScrollWheelActive = state;
	}
}
}
