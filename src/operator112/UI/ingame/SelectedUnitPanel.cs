/*
 * Shows one selected unit in a collapsible panel: a single unit info element, the squad's member
 * tags padded with empty seat placeholders, order buttons chosen by squad type and by whether the
 * vehicle can deploy, and a patrol toggle. SetData does the work for duty start, the next/previous
 * arrows and Deselect, and it stores the shown unit in selectedUnit, which the single-unit order
 * handlers read when they run. The expanded and hiddenByButton flags together decide whether the
 * panel opens by itself on a new selection. Every order goes through GiveOrder, which either
 * clears the unit's tasks or asks its on-site scene to release the squad first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.extensions;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class SelectedUnitPanel : ListView<Unit, SelectedUnitInfo>
    {
        [SerializeField]
        private TextMeshProUGUI orderButtonText;

        [SerializeField]
        private TextMeshProUGUI secondOrderButtonText;

        [SerializeField]
        private SelectedUnitTeamMemberTagList selectedUnitTeamMemberTagList;

        [SerializeField]
        private GameObject placeholderSeatPrefab;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private Button activatorButton;

        [SerializeField]
        private Button orderButton;

        [SerializeField]
        private Button secondOrderButton;

        [SerializeField]
        private Button arrowButton;

        [SerializeField]
        private Toggle patrolToggle;

        [SerializeField]
        private TextMeshProUGUI header;

        [SerializeField]
        private TextMeshProUGUI patrolToggleText;

        [SerializeField]
        private Button nextUnitButton;

        [SerializeField]
        private Button prevUnitButton;

        [SerializeField]
        private GameObjectSetActivetveChange activatorButtonGameObjectSetActivetveChange;

        [SerializeField]
        private GameObjectSetActivetveChange arrowButtonGameObjectSetActivetveChange;

        /// <summary>
        /// Tracks the animator's IsShown state; the arrow button's mirrored scale must flip in step
        /// with it.
        /// </summary>
        private bool expanded;

        /// <summary>
        /// True when the user last collapsed the panel with a button. While it is set, SetData does
        /// not reopen the panel; Deselect clears it when emptying the selection collapses the
        /// panel.
        /// </summary>
        private bool hiddenByButton = true;

        private Unit selectedUnit;

        /// <summary>
        /// Position of the shown unit in GameManager.instance.selectedUnits, used by the
        /// next/previous arrows to cycle with wrap-around.
        /// </summary>
        private int currentSelectedUnitIndex;

        /// <summary>
        /// Empty-seat objects created under the tag list for unfilled squad slots; SetData destroys
        /// and rebuilds them on every call.
        /// </summary>
        private List<GameObject> placeholderSeats = new List<GameObject>();

        private Coroutine corutineSetForSelectedUnit;

        public SelectedUnitPanel()
        {
            // Prefab name the base list view uses for its unit info element.
            PrefabName = "UnitInfo";
        }

        private void Awake()
        {
            ButtonAssignment.Assign(activatorButton, ActivatorBtnAction, ClickType.SHOW, null);
            ButtonAssignment.Assign(arrowButton, ArrowBtnAction, ClickType.HIDE, null);

            ButtonAssignment.Assign(nextUnitButton, SetDataForNextUnit, ClickType.NORMAL, null);
            ButtonAssignment.Assign(prevUnitButton, SetDataForPreviousUnit, ClickType.NORMAL, null);

            // Removed again in OnDestroy.
            ManagementController.viewOnlyChange += ManagementController_viewOnlyChange;
        }

        private void Start()
        {
            GameManager.instance.DutyStarted += SetDataForSelectedUnit;
        }

        /// <summary>
        /// View-only mode blocks both panel toggles under their own reason and collapses the panel
        /// if it is open.
        /// </summary>
        private void ManagementController_viewOnlyChange(bool viewOnly)
        {
            activatorButtonGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
            arrowButtonGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);

            // SetToAnimatorAndOthers flips the arrow unconditionally, so it is only called here
            // when the state actually changes from expanded to collapsed.
            if (viewOnly && expanded)
            {
                SetToAnimatorAndOthers(false);
            }
        }

        /// <summary>
        /// Undoes every event subscription this panel makes, including the squad and level-data
        /// ones added in SetData.
        /// </summary>
        private void OnDestroy()
        {
            ManagementController.viewOnlyChange -= ManagementController_viewOnlyChange;
            LevelDataHelper.SquadUpdated -= UpdateInfo;

            // The game manager may already be gone during teardown.
            if (GameManager.instance != null)
            {
                GameManager.instance.DutyStarted -= SetDataForSelectedUnit;
            }

            if (selectedUnit != null)
            {
                selectedUnit.Squad.SquadKilled -= Deselect;
            }
        }

        #region Actions

        /// <summary>
        /// The activator and arrow buttons act the same way. A collapse made through either one
        /// marks the panel as user-hidden, so later selections leave it closed.
        /// </summary>
        private void ActivatorBtnAction()
        {
            ToggleSquadData();

            if (!expanded)
            {
                hiddenByButton = true;
            }
        }

        private void ArrowBtnAction()
        {
            ToggleSquadData();

            if (!expanded)
            {
                hiddenByButton = true;
            }
        }
        #endregion

        /// <summary>
        /// Runs on DutyStarted to redraw the panel, so the order buttons are rebuilt for duty mode;
        /// it does nothing when no unit is shown.
        /// </summary>
        private void SetDataForSelectedUnit()
        {
            if (selectedUnit != null)
            {
                SetData(selectedUnit);
            }
        }

        /// <summary>
        /// Rebuilds the whole panel for one unit: the info element, the arrows, the member tags and
        /// placeholders, the order buttons, the expansion, and the squad subscriptions.
        /// </summary>
        public void SetData(Unit unit)
        {
            UpdateList(unit.ToEnumerable());

            // IndexOf gives -1 if the unit is not in the selection; the arrows then move to index
            // 0 (next) or wrap to the last unit (previous).
            if (GameManager.instance.selectedUnits.Count > 1)
            {
                currentSelectedUnitIndex = GameManager.instance.selectedUnits.IndexOf(unit);
                SetStateOfUnitChangeArrow(true);
            }
            else
            {
                SetStateOfUnitChangeArrow(false);
            }

            // Walks backwards and clears afterwards, so stale seats from the previously shown unit
            // never pile up.
            if (placeholderSeats.Count > 0)
            {
                for (int i = placeholderSeats.Count - 1; i >= 0; i--)
                {
                    Destroy(placeholderSeats[i]);
                }

                placeholderSeats.Clear();
            }

            // Must be set before AssignOrderButton, which reads selectedUnit rather than its
            // argument for the vehicle and squad type.
            selectedUnit = unit;
            AssignOrderButton(unit);
            Squad squad = unit.Squad;

            selectedUnitTeamMemberTagList.UpdateList(squad.members.Concat(squad.injuredMembers).Concat(squad.deadMembers.Keys));

            // Adds one seat per unfilled slot counting active, injured and dead members. Example:
            // MaxMemberCount 6 with 3 active, 1 injured and 1 dead gives 6 - 5 = 1 placeholder; a
            // full or overfull squad gets none.
            if (squad.members.Count + squad.injuredMembers.Count + squad.deadMembers.Count < squad.MaxMemberCount)
            {
                for (int i = 0; i < squad.MaxMemberCount - (squad.members.Count + squad.injuredMembers.Count + squad.deadMembers.Count); i++)
                {
                    placeholderSeats.Add(Instantiate(placeholderSeatPrefab, selectedUnitTeamMemberTagList.transform));
                }
            }

            // With a unit shown, both toggles lose their Reason3 block; SetToAnimatorAndOthers
            // then re-blocks whichever one does not match the current state.
            activatorButtonGameObjectSetActivetveChange.SetBlocking(false, EButtonInteractableReson.Reason3);
            arrowButtonGameObjectSetActivetveChange.SetBlocking(false, EButtonInteractableReson.Reason3);

            // Opens the panel automatically only if it was not last closed by the user.
            if (!hiddenByButton)
            {
                if (!expanded)
                {
                    ToggleSquadData();
                }
            }

            if (corutineSetForSelectedUnit != null)
            {
                StopCoroutine(corutineSetForSelectedUnit);
                corutineSetForSelectedUnit = null;
            }

            // UpdateList was given exactly one unit, so the first map entry is that unit's
            // element; an empty map yields a default pair whose Value is null.
            KeyValuePair<Unit, SelectedUnitInfo> firstElement = elementsMap.FirstOrDefault();

            if (firstElement.Value != null)
            {
                firstElement.Value.SetForSelectedUnit();
            }
            else
            {
                Debug.LogError("SelectUnitPanel this.elementsMap.FirstOrDefault().Value == null");
            }

            // Removing before adding keeps a single handler when SetData runs repeatedly for the
            // same squad or for the shared level event.
            LevelDataHelper.SquadUpdated -= UpdateInfo;
            LevelDataHelper.SquadUpdated += UpdateInfo;
            squad.SquadKilled -= Deselect;
            squad.SquadKilled += Deselect;
        }

        private void SetStateOfUnitChangeArrow(bool state)
        {
            header.text = state ? LEManager.Get("text.descriptions.Selected Units") : LEManager.Get("text.descriptions.Selected Unit");
            nextUnitButton.gameObject.SetActive(state);
            prevUnitButton.gameObject.SetActive(state);
        }

        /// <summary>
        /// Refreshes the info element and member tags for the shown squad during duty only.
        /// Placeholder seats and order buttons are not rebuilt here.
        /// </summary>
        private void UpdateInfo(Squad squad)
        {
            if (GameManager.instance.GameMode == GameMode.MANAGEMENT)
            {
                return;
            }

            if (squad.unit != selectedUnit)
            {
                return;
            }

            UpdateList(squad.unit.ToEnumerable());
            selectedUnitTeamMemberTagList.UpdateList(squad.members.Concat(squad.injuredMembers).Concat(squad.deadMembers.Keys));
        }

        /// <summary>
        /// Prefers the second order button, because when it is active it holds the go-to-base style
        /// order (the first one is Deploy or hidden). Falls back to the first button. Nothing
        /// happens if neither is active and enabled, for example when the panel object is inactive.
        /// </summary>
        public void InvokeGoToBaseAction()
        {
            if (secondOrderButton.isActiveAndEnabled)
            {
                secondOrderButton.onClick.Invoke();
            }
            else if (orderButton.isActiveAndEnabled)
            {
                orderButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// Unlike the single-unit handlers, each lambda captures its own loop unit instead of
        /// reading selectedUnit.
        /// </summary>
        public void InvokeGoToBaseActionForAllSelectedUnits()
        {
            foreach (Unit item in GameManager.instance.selectedUnits)
            {
                GiveOrder(() => { item.TryEnqueueTask(new GoToPOITask(item, item.GetPoiType())); }, item);
            }
        }

        public void InvokeGoToAssignedPosActionForAllSelectedUnits()
        {
            foreach (Unit item in GameManager.instance.selectedUnits)
            {
                // Vector3.zero serves as "no assigned place", so such units are skipped.
                if (item.Squad.AssignedToPlace != Vector3.zero)
                {
                    item.Squad.DispatcherAssignedToPlace = item.Squad.AssignedToPlace;

                    GiveOrder(() =>
                    {
                        // If the assigned point is the unit's own station, it travels there as a
                        // POI visit with that position; any other point gets a plain move task.
                        if (GameManager.instance.CityArea.IsPointMyStation(item.Squad.AssignedToPlace, item))
                        {
                            item.TryEnqueueTask(new GoToPOITask(item, item.GetPoiType(), true, item.Squad.AssignedToPlace, true));
                        }
                        else
                        {
                            item.TryEnqueueTask(item.GetMoveTask(item.Squad.AssignedToPlace));
                        }
                    }, item);
                }
            }
        }

        /// <summary>
        /// Stops showing the current unit. It detaches the squad and the button listeners, blocks
        /// both toggles, collapses the panel if the selection is now empty, and otherwise shows the
        /// last selected unit.
        /// </summary>
        public void Deselect()
        {
            if (selectedUnit == null)
            {
                return;
            }

            selectedUnit.Squad.SquadKilled -= Deselect;
            secondOrderButton.onClick.RemoveAllListeners();
            patrolToggle.onValueChanged.RemoveAllListeners();
            orderButton.onClick.RemoveAllListeners();
            selectedUnit = null;
            activatorButtonGameObjectSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);
            arrowButtonGameObjectSetActivetveChange.SetBlocking(true, EButtonInteractableReson.Reason3);

            // Clearing hiddenByButton here lets the panel reopen by itself on the next selection,
            // because it was closed by the selection emptying and not by the user.
            if (GameManager.instance.selectedUnits.Count == 0 && expanded)
            {
                ToggleSquadData();
                hiddenByButton = false;
            }

            LevelDataHelper.SquadUpdated -= UpdateInfo;

            // Hands off to SetData, which re-subscribes to the new unit's squad.
            if (GameManager.instance.selectedUnits.Count > 0)
            {
                SetData(GameManager.instance.selectedUnits[GameManager.instance.selectedUnits.Count - 1]);
            }
        }

        /// <summary>
        /// Both toggle buttons end up here; expanded flips and the animator and arrow follow.
        /// </summary>
        private void ToggleSquadData()
        {
            expanded = !expanded;

            SetToAnimatorAndOthers(expanded);
        }

        private void SetToAnimatorAndOthers(bool _expanded)
        {
            expanded = _expanded;

            animator.SetBool("IsShown", expanded);
            Transform trans = arrowButton.transform;
            Vector3 scl = trans.localScale;
            // Mirrors the arrow horizontally on each call, so two calls with the same value leave
            // the arrow pointing the wrong way.
            scl = new Vector3(-scl.x, scl.y, scl.z);
            trans.localScale = scl;

            // While expanded, the activator is blocked and the arrow is usable; while collapsed it
            // is the other way round.
            if (selectedUnit != null)
            {
                activatorButtonGameObjectSetActivetveChange.SetBlocking(expanded, EButtonInteractableReson.Reason3);
                arrowButtonGameObjectSetActivetveChange.SetBlocking(!expanded, EButtonInteractableReson.Reason3);
            }
        }

        /// <summary>
        /// Resets both buttons and the patrol toggle to a default layout, then configures them.
        /// Vehicles that cannot deploy get a type-specific return order plus a patrol toggle.
        /// Deployable vehicles get Deploy on the first button and the type's return order on the
        /// second. Squad types not listed keep the default layout.
        /// </summary>
        private void AssignOrderButton(Unit unit)
        {
            secondOrderButton.gameObject.SetActive(false);
            orderButton.gameObject.SetActive(true);
            patrolToggle.transform.parent.gameObject.SetActive(false);

            if (selectedUnit.Squad.VehicleType.DeployInto == worldmaker.data.PoiType.NONE)
            {
                switch (selectedUnit.Squad.Type)
                {
                    case ManagementObject.ObjectType.FIRE:

                        // Listeners are removed before isOn is set, so restoring the squad's
                        // patrol state does not call PatrolToggleOnValueChange.
                        patrolToggle.onValueChanged.RemoveAllListeners();
                        patrolToggle.transform.parent.gameObject.SetActive(true);
                        patrolToggle.isOn = unit.Squad.isPatrollingOn;
                        patrolToggle.onValueChanged.AddListener((bool state) =>
                        {
                            PatrolToggleOnValueChange(state, unit);
                        });

                        patrolToggleText.text = LEManager.Get("text.descriptions.Patrol");

                        SetFireUnitOrder(selectedUnit, orderButton, orderButtonText);
                        break;
    
                    // Police and army use only the second button for the station order and hide
                    // the first.
                    case ManagementObject.ObjectType.POLICE:
                    case ManagementObject.ObjectType.ARMY:
                        patrolToggle.onValueChanged.RemoveAllListeners();
                        secondOrderButton.gameObject.SetActive(true);
                        patrolToggle.transform.parent.gameObject.SetActive(true);
                        orderButton.gameObject.SetActive(false);
                        patrolToggle.isOn = unit.Squad.isPatrollingOn;
                        patrolToggle.onValueChanged.AddListener((bool state) =>
                        {
                            PatrolToggleOnValueChange(state, unit);
                        });

                        patrolToggleText.text = LEManager.Get("text.descriptions.Patrol");

                        ButtonAssignment.Assign(secondOrderButton, PoliceOrder, ClickType.NORMAL, null);
                        secondOrderButtonText.text = LEManager.Get("text.descriptions.Go to station");
                        break;
             
                    case ManagementObject.ObjectType.MEDICAL:
                        ButtonAssignment.Assign(orderButton, MedicOrder, ClickType.NORMAL, null);
                        patrolToggle.onValueChanged.RemoveAllListeners();
                        patrolToggle.transform.parent.gameObject.SetActive(true);
                        patrolToggle.isOn = unit.Squad.isPatrollingOn;
                        patrolToggle.onValueChanged.AddListener((bool state) =>
                        {
                            PatrolToggleOnValueChange(state, unit);
                        });

                        patrolToggleText.text = LEManager.Get("text.descriptions.Patrol");

                        orderButtonText.text = LEManager.Get("text.descriptions.Go to hospital");
                        break;
                }
            }
            else
            {
                // Deployable vehicles show both buttons and no patrol toggle.
                secondOrderButton.gameObject.SetActive(true);
                ButtonAssignment.Assign(orderButton, DeployOrder, ClickType.NORMAL, null);

                orderButtonText.text = LEManager.Get("text.descriptions.DeployOrder");

                switch (selectedUnit.Squad.Type)
                {
                    case ManagementObject.ObjectType.FIRE:
                        SetFireUnitOrder(selectedUnit, secondOrderButton, secondOrderButtonText);
                        break;
           
                    case ManagementObject.ObjectType.POLICE:
                    case ManagementObject.ObjectType.ARMY:
                        ButtonAssignment.Assign(secondOrderButton, PoliceOrder, ClickType.NORMAL);
                        secondOrderButtonText.text = LEManager.Get("text.descriptions.Go to station");
                        break;
              
                    case ManagementObject.ObjectType.MEDICAL:
                        ButtonAssignment.Assign(secondOrderButton, MedicOrder, ClickType.NORMAL);
                        secondOrderButtonText.text = LEManager.Get("text.descriptions.Go to hospital");
                        break;
                }

                // During duty, the panel expands automatically for deployable vehicles, whatever
                // hiddenByButton says.
                if (GameManager.instance.GameMode == GameMode.DUTY && !expanded)
                {
                    ToggleSquadData();
                }
            }
        }

        /// <summary>
        /// Picks the order by tank size. Example: a WaterCapacity of 0 gives the go-to-station
        /// order; any positive capacity gives Refill Water.
        /// </summary>
        public void SetFireUnitOrder(Unit unit, Button button, TextMeshProUGUI txt)
        {
            if (unit.Squad.VehicleType.WaterCapacity > 0f)
            {
                ButtonAssignment.Assign(button, FireOrder, ClickType.NORMAL);
                txt.text = LEManager.Get("text.descriptions.Refill Water");
            }
            else
            {
                ButtonAssignment.Assign(button, FireStationOrder, ClickType.NORMAL);
                txt.text = LEManager.Get("text.descriptions.FireStationOrder");
            }
        }

        /// <summary>
        /// These order handlers read selectedUnit when the lambda runs, not when the button is
        /// clicked. Police, fire-station and medic orders all enqueue a GoToPOITask for the unit's
        /// own POI type.
        /// </summary>
        public void PoliceOrder()
        {
            GiveOrder(() => { selectedUnit.TryEnqueueTask(new GoToPOITask(selectedUnit, selectedUnit.GetPoiType())); });
        }

        public void FireOrder()
        {
            GiveOrder(() => { selectedUnit.TryEnqueueTask(new RefillWaterTask(selectedUnit)); });
        }

        public void FireStationOrder()
        {
            GiveOrder(() => { selectedUnit.TryEnqueueTask(new GoToPOITask(selectedUnit, selectedUnit.GetPoiType())); });
        }

        public void MedicOrder()
        {
            GiveOrder(() => { selectedUnit.TryEnqueueTask(new GoToPOITask(selectedUnit, selectedUnit.GetPoiType())); });
        }

        public void DeployOrder()
        {
            GiveOrder(() => { selectedUnit.DeployPoi(); });
        }

        /// <summary>
        /// Flips patrol for police squads in the selection only. The shown toggle is synced without
        /// notification so the handler is not run a second time.
        /// </summary>
        public void ChangeStateOfPatrolForAllSelectedUnits()
        {
            foreach (Unit unit in GameManager.instance.selectedUnits.Where(unit => unit.Squad.Type == ManagementObject.ObjectType.POLICE))
            {
                PatrolToggleOnValueChange(!unit.Squad.isPatrollingOn, unit);

                if (selectedUnit == unit)
                {
                    patrolToggle.SetIsOnWithoutNotify(unit.Squad.isPatrollingOn);
                }
            }
        }

        /// <summary>
        /// isOn is set without notification and onValueChanged is invoked explicitly, so the
        /// patrol handler runs exactly once.
        /// </summary>
        public void ChangeStateOfCurrentPatrolToggle()
        {
            bool val = !patrolToggle.isOn;
            patrolToggle.SetIsOnWithoutNotify(val);
            patrolToggle.onValueChanged.Invoke(val);
        }

        /// <summary>
        /// Turning patrol on starts a patrol now if the unit is idle and hooks EnqueuePatrolTask so
        /// later idle moments start new patrols. Turning it off removes the idle hooks and aborts
        /// tasks only if a patrol is currently running.
        /// </summary>
        public void PatrolToggleOnValueChange(bool state, Unit unit)
        {
            unit.Squad.isPatrollingOn = state;
            TaskExecuter executer = unit.GetTaskExecuter();

            if (state)
            {
                if (!executer.IsExecutingTask)
                {
                    unit.EnqueuePatrolTask();
                }

                unit.OnTaskIdleForPatrol += EnqueuePatrolTask;
            }
            else
            {
                unit.ClearOnTaskIdleForPatrol();

                if (executer.CurrentTask is PatrolTask)
                {
                    unit.AbortAllTasks();
                }
            }
        }

        /// <summary>
        /// Idle-time patrols are started during duty only.
        /// </summary>
        private void EnqueuePatrolTask(Unit unit)
        {
            if (GameManager.instance.GameMode == GameMode.DUTY)
            {
                unit.EnqueuePatrolTask();
            }
        }

        /// <summary>
        /// Runs an order for the given unit, or for the shown unit when none is given. A unit not
        /// on site drops all its tasks and runs the order at once. On site, the scene must allow
        /// interruption: the current task is aborted and the order is passed to the scene's
        /// SquadLeave. Otherwise the unit reports on the radio that it cannot comply.
        /// </summary>
        private void GiveOrder(Action order, Unit unit = null)
        {
            Unit dispatchFleet = unit != null ? unit : selectedUnit;
            OnsiteScene onSite = dispatchFleet.atOnsite;

            if (onSite == null)
            {
                dispatchFleet.AbortAllTasks();
                order();
            }
            else if (onSite.CanInterruptScene(dispatchFleet.Squad))
            {
                dispatchFleet.AbortCurrentTask();
                onSite.SquadLeave(dispatchFleet.Squad, order);
            }
            else
            {
                dispatchFleet.TellOnRadioUnable();
            }
        }

        /// <summary>
        /// The arrows are only shown when SetData saw more than one selected unit. Example with 3
        /// units: index 2 becomes 3, which wraps to 0.
        /// </summary>
        private void SetDataForNextUnit()
        {
            currentSelectedUnitIndex++;

            if (currentSelectedUnitIndex >= GameManager.instance.selectedUnits.Count)
            {
                currentSelectedUnitIndex = 0;
            }

            SetData(GameManager.instance.selectedUnits[currentSelectedUnitIndex]);
        }

        private void SetDataForPreviousUnit()
        {
            currentSelectedUnitIndex--;

            // Example with 3 units: index 0 becomes -1, which wraps to 2.
            if (currentSelectedUnitIndex < 0)
            {
                currentSelectedUnitIndex = GameManager.instance.selectedUnits.Count - 1;
            }

            SetData(GameManager.instance.selectedUnits[currentSelectedUnitIndex]);
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
