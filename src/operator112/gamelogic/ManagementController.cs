/*
 * Runs the management screen from which a duty is started. It wires the UI buttons to actions,
 * passes buy, sell and assign requests to LevelDataHelper, and turns selections into static events
 * (ShopToggled, InfoToggled, ElementSelected, UIToggled, viewOnlyChange) that panels subscribe to.
 * Buttons are blocked through SetBlocking with a reason code, so progress unlocks, career points,
 * scenario play and view-only mode each add or lift their own block. Subscriptions made in
 * InitializeSingleton and Start are removed in OnDestroy. View-only mode pauses time, blocks
 * editing and shows the management panels, and leaving it resumes play.
 */
namespace com.drarezo.operator112.gamelogic
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using TMPro;
    using com.drarezo.operator112.UI;
    using com.drarezo.operator112.util;
    using com.drarezo.operator112.utils;
    using com.drarezo.utilities.dlc;
    using com.drarezo.utilities.SceneLoader;
    using com.drarezo.worldmaker.data;
    using com.drarezo.operator112.gamelogic.teammembers;
    using com.drarezo.operator112.gamelogic.mails;
    using com.drarezo.operator112.debugging;
    using com.drarezo.operator112.cameras;
    using com.drarezo.operator112.gamelogic.equipment;
    using com.drarezo.operator112.gamelogic.squads;
    using com.drarezo.operator112.gamelogic.dispatchers;
    using com.drarezo.operator112.gameStates;
    using com.drarezo.operator112.managers;
    using com.drarezo.operator112.managers_;
    using com.drarezo.operator112.UI.management;
    using com.drarezo.operator112.UI.management.gearEditor;
    using com.drarezo.operator112.UI.common;
    using System;

    /// <summary>
    /// Scene singleton; other code, and this class itself, reach it through
    /// ManagementController.instance.
    /// </summary>
    public class ManagementController : MonoBehaviourSingleton<ManagementController>
    {
        #region Events and Handlers

        /// <summary>
        /// Raised with the shop to show; ShopType.NONE closes the open shop.
        /// </summary>
        public delegate void ShopAction(ShopType shopType);
        public static event ShopAction ShopToggled;
        
        public delegate void InfoAction(InfoType infoType);
        public static event InfoAction InfoToggled;

        /// <summary>
        /// selected false means deselect; a null member makes the event apply to the squad as a
        /// whole rather than to one of its members.
        /// </summary>
        public delegate void Selection(SelectionType selectionType, bool selected, Squad squad, TeamMember member = null, bool wasClicked = false);
        public static event Selection ElementSelected;

        public delegate void ToggleUI(bool active);
        public static event ToggleUI UIToggled;

        /// <summary>
        /// Raised only when ChangeViewOnlny actually switches the mode, carrying the new value.
        /// </summary>
        public static event System.Action<bool> viewOnlyChange;
        
        /// <summary>
        /// Handlers of DutyStarting set canStart to false to veto the start of a duty.
        /// </summary>
        public class StartDutyEventArgs
        {
            public bool canStart = true;
        }
        public delegate void StartDutyEvent(StartDutyEventArgs args);
        /// <summary>
        /// Instance event, unlike the static ones, and so not covered by VerifyHandlers.
        /// </summary>
        public event StartDutyEvent DutyStarting;

        #endregion

        #region Parameters

        [SerializeField]
        GearEditor gearEditor;

        [Header("Interactables")]
        public ButtonInteractableChange newSquadButtonInteractable;
        public ButtonInteractableChange predefinedSquadsButtonInteractable;

        public Button startDeploymentButton;
        public Button goToDuty;
        public DistrictSelector districtSelector;
        public DistrictSelector districtSelectorStatistic;


        public Button addDistrictButton;
        [SerializeField]
        GameObjectSetActivetveChange addDistrict;
        [SerializeField]
        private ButtonInteractableChange addDistrictButtonInteractableChange;

        [SerializeField]
        TooltipTrigger startButtonBlocker;
        [SerializeField]
        Button openGearEditorButton;

        [Header("Interactables - panel buttons")]
        public Button squadsPanelButton;
        public Button objectivesPanelButton;
        public Button mailPanelButton;
        public Button weatherPanelButton;
        public Button districtsPanelButton;
        public Button statisticsPanelButton;
        public Button facilitiesPanelButton;

        [Header("Misc")]
        public GameObject shinePrefab;
        public Image ExpertModeBlur;

        [Header("UI View State (volatile)")]
        public MailInstance MailInstanceDetails;

        /// <summary>
        /// One reused instance; StartDuty resets canStart before each raise, so a veto from an
        /// earlier attempt does not carry over.
        /// </summary>
        StartDutyEventArgs startDutyArgs = new StartDutyEventArgs();

        /// <summary>
        /// Tracks whether the management panels are shown, so ChangeViewOnlny only calls Show or
        /// Hide when the state must change.
        /// </summary>
        bool showManagementUI = true;
        [SerializeField]
        private Button hamburgerBtn;

        #endregion

        #region View Setup

        [SerializeField] IncidentsPanel incidentsPanel;
        [SerializeField] TeamMemberPanel teamMemberPanel;
        [SerializeField] TextMeshProUGUI textMoney;
        [SerializeField] CanvasGroup careerPointsCanvas;
        
        public GameObjectSetActivetveChange botomStart;
        public GameObjectSetActivetveChange botomReturnToDuty;

        /// <summary>
        /// Changed only through ChangeViewOnlny, which also pauses or resumes time to match it.
        /// </summary>
        private bool viewOnly = false;

        #endregion

        /// <summary>
        /// Remembered by SelectGear so that SelectLastGear can reopen the gear shop for the same
        /// member.
        /// </summary>
        private TeamMember lastSelectedMemberToAddGear;

        public bool ViewOnlny
        {
            get { return viewOnly; }
        }


        #region Init

        /// <summary>
        /// Applies the current progress locks once, then reapplies them each time
        /// ProgressData.UnlockedFeatures fires; a null progress makes LockByProgress return without
        /// change.
        /// </summary>
        protected override void InitializeSingleton()
        {
            base.InitializeSingleton();

            LockByProgress(LevelDataHelper.GetProgressData());

            ProgressData.UnlockedFeatures += LockByProgress;
        }

        /// <summary>
        /// Undoes the subscriptions from InitializeSingleton and Start and unloads both district
        /// selectors; GameManager.instance is null-checked because it can be null at this point.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            districtSelector.DistrictsUnloaded();
            districtSelectorStatistic.DistrictsUnloaded();
            InfoToggled -= UnselectDistrict;
            ProgressData.UnlockedFeatures -= LockByProgress;

            LevelDataHelper.CareerPointsUpdated -= OnCareerPointsUpdated;
            if (GameManager.instance != null)
            {
                GameManager.instance.ManagementStarted -= ShowAddDistrictPanel;
            }
        }

        /// <summary>
        /// Adding districts is blocked under Reason3 in campaign or scenario play; scenario play
        /// also hides career points by setting the canvas alpha to 0 rather than disabling it. The
        /// handler is then run once with the current points, so the button state is correct before
        /// any update event arrives.
        /// </summary>
        void Start()
        {
            AssignButtonActions();
            if (GameManager.instance.levelData != null)
            {
                addDistrict.SetBlocking(GameManager.instance.levelData.campaignData.isCampaignPlay || GameManager.instance.levelData.isScenario, EButtonInteractableReson.Reason3);
                if (GameManager.instance.levelData.isScenario)
                {
                    careerPointsCanvas.alpha = 0;
                }
            }

            var leveldata = LevelDataHelper.GetLevelData();
            if (leveldata != null)
            {
                OnCareerPointsUpdated(leveldata.campaignData.isCampaignPlay, leveldata.CareerPoints);
            }

            InfoToggled += UnselectDistrict;
            GameManager.instance.ManagementStarted += ShowAddDistrictPanel;
            LevelDataHelper.CareerPointsUpdated += OnCareerPointsUpdated;
        }

        /// <summary>
        /// Any info panel change clears the district selection, including the changes this class
        /// raises itself.
        /// </summary>
        void UnselectDistrict(InfoType infotype)
        {
            SelectDistrict(null);
        }

        /// <summary>
        /// Ignores both arguments and reads the level data again. Blocks the add-district button
        /// when points are below the cheapest neighbour: 40 points against a minimum of 50 blocks
        /// it, 60 does not. The start-button blocker and its tooltip are shown only when
        /// MustAddDistictValue says a district must be bought first. With no level data, blocked
        /// stays false and MustAddDistictValue(null) returns false.
        /// </summary>
        private void OnCareerPointsUpdated(bool isCampaign, int carrierPoint)
        {
            bool blocked = false;
            bool isAdd = false;
            LevelData ld = LevelDataHelper.GetLevelData();
            if (ld != null)
            {
                ResetNeighbourMinCost(ld);
                if (ld.CareerPoints < ld.DistictNeighberCostMin)
                {
                    blocked = true;
                }

                if (ld.DistictNeighberCostMin == Int32.MaxValue)
                {
                    isAdd = true;
                    Debug.Log("youAddAllDistricts");
                }
            }

            addDistrictButtonInteractableChange.SetBlocking(blocked, EButtonInteractableReson.Reason3);

            bool needAddDistrict = MustAddDistictValue(ld);
            this.startButtonBlocker.SetTooltip(new TooltipText(LocalizationEditor.LEManager.Get("text.descriptions.NOT AVAILABLE BUY DISTRICT"), "#FFFFFF", 12, TextAlignmentOptions.Left), "hide");
            this.startButtonBlocker.gameObject.SetActive(needAddDistrict);
        }

        /// <summary>
        /// Int32.MaxValue in DistictNeighberCostMin marks that no neighbour cost is left. When it
        /// is set but the district and neighbour area counts differ, the minimum is set to 1, so
        /// the caller's check blocks only at 0 career points or fewer.
        /// </summary>
        private void ResetNeighbourMinCost(LevelData levelData)
        {
            if (levelData.DistictNeighberCostMin == Int32.MaxValue && levelData.districtsData.areas.Length != levelData.neighboursData.areas.Length)
            {
                levelData.DistictNeighberCostMin = 1;
            }
        }

        /// <summary>
        /// Returns true only in non-campaign play with a loaded city area when forceAreaExpand is
        /// set, points reach DistictNeighberCostMax, and the configured threshold is at least the
        /// city area's own career points. Example: 300 points, a maximum of 250, a threshold of 100
        /// and city points of 80 gives true. Equal neighbour and district area counts then force
        /// false, and addingDistrictsBlocked returns false at once.
        /// </summary>
        public bool MustAddDistictValue(LevelData levelData)
        {
            if (levelData != null && levelData.addingDistrictsBlocked)
            {
                return false;
            }

            bool mustAddDistict = false;
            if (levelData != null && !levelData.campaignData.isCampaignPlay && GameManager.instance.CityArea != null)
            {
                if (levelData.CareerPoints >= levelData.DistictNeighberCostMax 
                    && Singleton<Config>.instance.devConfig.game.careerPointsConfig.addDistrictCareerPointsThreshold
                        >= GameManager.instance.CityArea.CareerPoints && levelData.forceAreaExpand)
                {
                    mustAddDistict = true;
                }
            }
            // When any of this data is null, an error is logged and the result is returned as
            // already computed.
            if (levelData != null && levelData.neighboursData != null && levelData.districtsData != null)
            {
                if (levelData.neighboursData.areas.Length == levelData.districtsData.areas.Length)
                {
                    Debug.Log("Change mustAddDistict to false");
                    mustAddDistict = false;
                }
            }
            else
            {
                Debug.LogError("shoud not hapend levelData != null && levelData.neighboursData != null && levelData.districtsData != null");
            }

            Debug.Log("mustAddDistict=" + mustAddDistict);
            return mustAddDistict;
        }
        /// <summary>
        /// If the squad being removed is the selected one, the shop filter and shop are cleared
        /// first so no shop stays open for it.
        /// </summary>
        public void Remove(Squad squad)
        {
            if (squad.Equals(LevelDataHelper.SelectedSquad))
            {
                FilterShops(ManagementObject.ObjectType.NONE);
                ShopToggled(ShopType.NONE);
            }
            LevelDataHelper.RemoveSquad(squad);
        }

        /// <summary>
        /// Opens the squads info panel with no shop, calls SetManagementClamp(false) on the game
        /// camera, and reapplies the addingDistrictsBlocked block under the progress-data reason
        /// before announcing the UI as shown.
        /// </summary>
        public void ShowManagementUI()
        {
            this.showManagementUI = true;
            CameraManager.instance.GameCamera.SetManagementClamp(false);
            ShopToggled(ShopType.NONE);
            InfoToggled(InfoType.SQUADS);
            addDistrict.SetBlocking(GameManager.instance.levelData.addingDistrictsBlocked, EButtonInteractableReson.ReasonProgresData);

            UIToggled(true);
        }

        /// <summary>
        /// Closes any shop and info panel, then announces the UI as hidden; showManagementUI is
        /// kept in step for ChangeViewOnlny.
        /// </summary>
        public void HideManagementUI()
        {
            this.showManagementUI = false;
            ShopToggled(ShopType.NONE);
            InfoToggled(InfoType.NONE);
            UIToggled(false);
        }

        public void ShowGeneralStats()
        {
            InfoToggled(InfoType.GENERAL_STATS);
        }

        /// <summary>
        /// When withoutSelectingDistrict is false, districtID must have a value, since it is cast
        /// to long for the statistics selector.
        /// </summary>
        public void ShowIncidentStats(long? districtID, bool withoutSelectingDistrict)
        {
            InfoToggled(InfoType.INCIDENTS_STATS);
            if (!withoutSelectingDistrict)
            {
                this.districtSelectorStatistic.SelectDistrict((long)districtID);
            }
        }

        /// <summary>
        /// Does nothing unless the facilities DLC flag is set, matching AssignButtonActions, which
        /// hides the button in that case.
        /// </summary>
        public void ShowFacilityPanel()
        {
            if (!DLCInfo.FACILITIES)
                return;

            ToggleInfoPanel(facilitiesPanelButton, InfoType.FACILITIES);
        }

        /// <summary>
        /// Both selectors receive the same city area; OnDestroy calls DistrictsUnloaded on both.
        /// </summary>
        public void FinishLoadingCityData(CityArea cityArea)
        {
            districtSelector.DistrictsLoaded(cityArea);
            districtSelectorStatistic.DistrictsLoaded(cityArea);
        }

        public void SetDistrictSelectorSquad(long districtID)
        {
            districtSelector.SelectDistrict(districtID);
        }

        /// <summary>
        /// Clears the selection, closes the shop and resets the squad filter, in that order.
        /// </summary>
        void HideShops()
        {
            DeselectSelected();
            ShopToggled(ShopType.NONE);
            FilterSquads(ManagementObject.ObjectType.NONE);
        }

        /// <summary>
        /// Called once from Start. Without the facilities DLC the facilities button is hidden
        /// instead of wired. The hamburger button toggles the escape pop-up through SceneLoader.
        /// </summary>
        void AssignButtonActions()
        {
            ButtonAssignment.Assign(newSquadButtonInteractable.Button, CreateNewSquad, ClickType.NORMAL);
            ButtonAssignment.Assign(openGearEditorButton, OpenGearEditor, ClickType.NORMAL);
            ButtonAssignment.Assign(predefinedSquadsButtonInteractable.Button, OpenPredefinedSquadsPanel, ClickType.NORMAL);

            ButtonAssignment.Assign(squadsPanelButton, () => { ToggleInfoPanel(squadsPanelButton, InfoType.SQUADS); }, ClickType.NORMAL);

            ButtonAssignment.Assign(objectivesPanelButton, () => { ToggleInfoPanel(objectivesPanelButton, InfoType.OBJECTIVES); }, ClickType.NORMAL);

            ButtonAssignment.Assign(mailPanelButton, () => { ToggleInfoPanel(mailPanelButton, InfoType.MAIL); }, ClickType.NORMAL);

            ButtonAssignment.Assign(weatherPanelButton, () => { ToggleInfoPanel(weatherPanelButton, InfoType.WEATHER); }, ClickType.NORMAL);

            ButtonAssignment.Assign(districtsPanelButton, () => { ToggleInfoPanel(districtsPanelButton, InfoType.DISTRICTS); }, ClickType.NORMAL);

            ButtonAssignment.Assign(statisticsPanelButton, () => { ToggleInfoPanel(statisticsPanelButton, InfoType.GENERAL_STATS); }, ClickType.NORMAL);

            if(DLCInfo.FACILITIES)
                ButtonAssignment.Assign(facilitiesPanelButton, () => { ToggleInfoPanel(facilitiesPanelButton, InfoType.FACILITIES); }, ClickType.NORMAL);
            else
                facilitiesPanelButton.gameObject.SetActive(false);
                
           
            ButtonAssignment.Assign(startDeploymentButton, StartDuty, ClickType.NORMAL);
            ButtonAssignment.Assign(hamburgerBtn, SceneLoader.instance.ChangeEscPopUpState, ClickType.NORMAL);
            ButtonAssignment.Assign(addDistrictButton, AddDistrickOnClick, ClickType.NORMAL);
            ButtonAssignment.Assign(goToDuty, GoToDutyOnClick, ClickType.NORMAL);

        }
        /// <summary>
        /// Going back to the squads panel while the dispatcher filter is active restores the filter
        /// that was in place before dispatchers were shown. A null button skips the shine effect.
        /// </summary>
        public void ToggleInfoPanel(Button button, InfoType infoType)
        {
            if (infoType == InfoType.SQUADS)
            {
                if (ViewData.CurrentFilterMode == ManagementObject.ObjectType.DISPATCHER)
                {
                    ViewData.ChangeFilter(true, ViewData.filterModeBeforeDispatchers);
                }
            }
            if(InfoToggled != null)
            InfoToggled(infoType);

            if (button != null)
            {
                MakeShineEffect(button);
            }
        }
        /// <summary>
        /// The shine is parented to the button without keeping world position and placed at sibling
        /// index 0, so the UI draws it behind the button's other children. This method does not
        /// remove it.
        /// </summary>
        public void MakeShineEffect(Button button) 
        {
            GameObject obj = Instantiate(shinePrefab);
            obj.transform.SetParent(button.transform, false);
            obj.transform.SetSiblingIndex(0);
        }

        /// <summary>
        /// Handler for GameManager.ManagementStarted; the duty argument is not read, and the
        /// add-district panel opens only when MustAddDistictValue requires it.
        /// </summary>
        public void ShowAddDistrictPanel(int duty)
        {
            LevelData ld = GameManager.instance.levelData;
            if (ManagementController.instance.MustAddDistictValue(ld))
            {
                DutySummary.instance.ShowAddDistrictPanel();
            }
        }

        /// <summary>
        /// Opens the panel without the MustAddDistictValue check that ShowAddDistrictPanel makes.
        /// </summary>
        public void AddDistrickOnClick()
        {
            DutySummary.instance.ShowAddDistrictPanel();
        }

        /// <summary>
        /// If squad validation fails, filters and the district selection are cleared and the squads
        /// panel opens so the player can fix the squads. Otherwise DutyStarting listeners may veto,
        /// and only then is the game switched to DutyState.
        /// </summary>
        public void StartDuty()
        {
            if (!LevelDataHelper.ValidateSquads())
            {
                ManagementController.instance.FilterSquads(ManagementObject.ObjectType.NONE);
                ManagementController.instance.SelectDistrict(null);

                ToggleInfoPanel(squadsPanelButton, InfoType.SQUADS);
                LevelDataHelper.ValidateSquads();
                return;
            }

            // Reset before raising, since the args object is reused between attempts.
            startDutyArgs.canStart = true;

            if (DutyStarting != null)
                DutyStarting(startDutyArgs);

            if (!startDutyArgs.canStart)
            {
                UnityEngine.Debug.LogFormat("New duty not started");
                return;
            }
            GameStateManager.instance.SetState(new DutyState());
        }

        /// <summary>
        /// Acts only in view-only mode, where it returns to the running game; when not in view-only
        /// mode the click does nothing.
        /// </summary>
        public void GoToDutyOnClick()
        {
            if(viewOnly)
            {
                ChangeViewOnlny(false);
                return;
            }
        }

        /// <summary>
        /// Opens the editor first. With duplicate false, the existing gear type is marked as
        /// edited; otherwise the gear type is loaded into the editor.
        /// </summary>
        public void OpenGearEditor(GearType gearType, bool duplicate = true)
        {
            OpenGearEditor();

            if (!duplicate)
            {
                this.gearEditor.MarkGearAsEdited(gearType);
            }
            else
            {
                this.gearEditor.LoadGearType(gearType);
            }
        }

        /// <summary>
        /// Opens the editor and then switches the shop to GEAR_EDITOR so other panels close.
        /// </summary>
        public void OpenGearEditor()
        {
            this.gearEditor.OpenGearEditor();
            ShopToggled(ShopType.GEAR_EDITOR);
        }


        /// <summary>
        /// Clears the squad filter and selection and deletes a squad that is still being created
        /// before the predefined-squads shop opens.
        /// </summary>
        public void OpenPredefinedSquadsPanel()
        {
            ViewData.ChangeFilter(true, ManagementObject.ObjectType.NONE);
            DeselectSelected();
            var emptySquad = LevelDataHelper.EmptySquad;
            LevelDataHelper.DeleteCreatedSquad();

            ShopToggled(ShopType.PREDEFINED_SQUADS);
        }

        /// <summary>
        /// Reuses an existing empty squad that has no vehicle yet; only when there is none, or it
        /// already has a vehicle, is a new squad created and the vehicle shop opened. EmptySquad is
        /// read again afterwards so the newly created squad is selected.
        /// </summary>
        public void CreateNewSquad()
        {
            ViewData.ChangeFilter(true, ManagementObject.ObjectType.NONE);
            DeselectSelected();
            var emptySquad = LevelDataHelper.EmptySquad;
            if (emptySquad == null || emptySquad.HasVehicle)
            {
                LevelDataHelper.CreateSquad();
                ShopToggled(ShopType.VEHICLES);
            }
            SelectVehicle(LevelDataHelper.EmptySquad);
        }

        /// <summary>
        /// Buys only when LevelDataHelper.CanBuy allows it, by assigning with buy set to true;
        /// otherwise the click is only logged.
        /// </summary>
        public void Buy(VehicleInstance vehicle)
        {
            if (LevelDataHelper.CanBuy(vehicle.VehicleType))
            {
                Assign(vehicle, true);
            }
            else
            {
                Debug.Log("NOT ENOUGH MONEY");
            }
        }

        public void Buy(PersonResource person)
        {
            if (LevelDataHelper.CanBuy(person))
            {
                Assign(person, true);
            }
            else
            {
                Debug.Log("NOT ENOUGH MONEY");
            }
        }

        public void Buy(GearType gear)
        {
            if (LevelDataHelper.CanBuy(gear))
            {
                Assign(gear, true);
            }
            else
            {
                Debug.Log("NOT ENOUGH MONEY");
            }
        }

        /// <summary>
        /// The teamMembers argument is not read; affordability depends only on the predefined
        /// squad.
        /// </summary>
        public bool CanBuy(PredefinedSquad predefinedSquad, List<PredefinedSquadTeamMember> teamMembers = null)
        {
            if (LevelDataHelper.CanBuy(predefinedSquad))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Squads of type ARMY skip the affordability check. Returns false only for an unaffordable
        /// non-army squad, and passes teamMembers on to LevelDataHelper.Buy.
        /// </summary>
        public bool Buy(PredefinedSquad predefinedSquad, List<PredefinedSquadTeamMember> teamMembers = null)
        {
            if (LevelDataHelper.CanBuy(predefinedSquad) || predefinedSquad.type == ManagementObject.ObjectType.ARMY)
            {
                LevelDataHelper.Buy(predefinedSquad, teamMembers);
            }
            else
            {
                Debug.Log("NOT ENOUGH MONEY");
                return false;
            }
            return true;
        }

        public void Sell(VehicleInstance vehicleInstance)
        {
            LevelDataHelper.Sell(vehicleInstance);
        }

        public void Sell(GearType gearType)
        {
            LevelDataHelper.Sell(gearType);
        }

        /// <summary>
        /// Only when the assignment succeeds does the flow move on to the team-member shop,
        /// filtered by the vehicle's type, with the selected squad ready to receive members.
        /// </summary>
        public void Assign(VehicleInstance vehicle, bool buy)
        {
            if (LevelDataHelper.Assign(vehicle, buy))
            {
                ShopToggled(ShopType.TEAMMEMBERS);
                FilterShops(vehicle.Type);
                SelectAddingMembers(LevelDataHelper.SelectedSquad, false);
            }
        }

        /// <summary>
        /// Picks the overload by runtime type; a person that is neither a TeamMember nor a
        /// Dispatcher is ignored.
        /// </summary>
        public void Assign(PersonResource person, bool buy)
        {
            if (person is TeamMember)
            {
                Assign(person as TeamMember, buy);
            }
            else if (person is Dispatcher)
            {
                Assign(person as Dispatcher, buy);
            }
        }

        public void Assign(GearType gear, bool buy = false)
        {
            LevelDataHelper.Assign(gear, buy);
        }


        private void Assign(Dispatcher dispatcher, bool buy)
        {
            LevelDataHelper.Assign(dispatcher, buy);
        }

        /// <summary>
        /// The third argument to LevelDataHelper.Assign is always true from here.
        /// </summary>
        private void Assign(TeamMember member, bool buy)
        {
            LevelDataHelper.Assign(member, buy, true);
        }

        /// <summary>
        /// Clears the tag's member and gear highlights before the member leaves the squad.
        /// </summary>
        public void Unassign(Squad squad, TeamMemberTag memberTag)
        {
            memberTag.ToggleSelectMember(false);
            memberTag.ToggleSelectGear(false);

            LevelDataHelper.Unassign(squad, memberTag.Element);
        }

        /// <summary>
        /// Selects the member both in the UI and in LevelDataHelper, then opens the team-member
        /// shop filtered by the squad's type.
        /// </summary>
        public void ReplaceMember(Squad squad, TeamMember memberToReplace, int replacePosition)
        {
            SelectTeamMember(squad, memberToReplace);
            LevelDataHelper.SelectSquad(squad, memberToReplace);
            ShopToggled(ShopType.TEAMMEMBERS);
            FilterShops(squad.Type);
        }

        /// <summary>
        /// Stores the member for SelectLastGear, then selects it in gear mode and opens the gear
        /// shop.
        /// </summary>
        public void SelectGear(Squad squad, TeamMember member)
        {
            lastSelectedMemberToAddGear = member;
            SelectTeamMember(squad, member, true);
            ShopToggled(ShopType.GEARS);
        }

        /// <summary>
        /// Skipped when no member was stored or that member is no longer assigned to a squad.
        /// </summary>
        public void SelectLastGear()
        {
            if(lastSelectedMemberToAddGear != null && lastSelectedMemberToAddGear.assignedSquad != null)
            {
                SelectGear(lastSelectedMemberToAddGear.assignedSquad, lastSelectedMemberToAddGear);
            }
        }

        /// <summary>
        /// SelectSquad runs first, which may clear the previous selection, then the member-level
        /// event is raised and the member is stored in LevelDataHelper.
        /// </summary>
        public void SelectTeamMember(Squad squad, TeamMember member, bool gear = false)
        {
            if (gear)
            {
                SelectSquad(squad, ShopType.GEARS);
                ElementSelected(SelectionType.GEAR, true, squad, member);
            }
            else
            {
                SelectSquad(squad, ShopType.TEAMMEMBERS);
                ElementSelected(SelectionType.TEAMMEMBER, true, squad, member);
            }
            LevelDataHelper.SelectMember(member);
        }

        /// <summary>
        /// SelectSquad also opens the vehicle shop filtered by the squad's type.
        /// </summary>
        public void SelectVehicle(Squad squad)
        {
            SelectSquad(squad, ShopType.VEHICLES);

            if(ElementSelected != null)
                ElementSelected(SelectionType.VEHICLE, true, squad);
        }

        /// <summary>
        /// The vehicle argument is not read; the team-member shop opens and the squad-level
        /// team-member selection is raised.
        /// </summary>
        public void SelectAddingMembers(Squad squad, bool vehicle = false)
        {
            SelectSquad(squad, ShopType.TEAMMEMBERS);

            if (ElementSelected != null)
                ElementSelected(SelectionType.TEAMMEMBER, true, squad);
        }

        /// <summary>
        /// Defaults to the selected squad and does nothing if there is none. Raises deselect for
        /// squad, vehicle and team member at squad level; when a member is selected it also
        /// deselects that member's team-member and gear entries and clears it in LevelDataHelper;
        /// squad-level gear is deselected last.
        /// </summary>
        public void DeselectSelected(Squad squad = null)
        {
            if (squad == null)
            {
                squad = LevelDataHelper.SelectedSquad;
            }
            var member = LevelDataHelper.SelectedMember;
            if (squad != null)
            {
                if (ElementSelected != null)
                {
                    ElementSelected(SelectionType.SQUAD, false, squad);
                    ElementSelected(SelectionType.VEHICLE, false, squad);
                    ElementSelected(SelectionType.TEAMMEMBER, false, squad);
                }
                if (member != null)
                {
                    if (ElementSelected != null)
                    {
                        ElementSelected(SelectionType.TEAMMEMBER, false, squad, member);
                        ElementSelected(SelectionType.GEAR, false, squad, member);
                    }
                    LevelDataHelper.SelectMember(null);
                }
                if (ElementSelected != null)
                {
                    ElementSelected(SelectionType.GEAR, false, squad);
                }
            }
        }

        /// <summary>
        /// Runs DeselectSelected for each squad, so each squad receives its own deselect events.
        /// </summary>
        void DeselectAllSquadLabel()
        {
            foreach (Squad s in LevelDataHelper.Squads)
            {
                DeselectSelected(s);
            }
        }

        /// <summary>
        /// Without the multi-select key, the old selection is cleared and GameManager selects only
        /// this squad using the game camera. With the key held, the squad is added to or removed
        /// from GameManager's selection. Either way the given shop opens, filtered by the squad's
        /// type.
        /// </summary>
        public void SelectSquad(Squad squad, ShopType elementType = ShopType.NONE)
        {
            if (!SelectionManager.IsHoldsKeyToSelect())
            {
                DeselectSelected();
            }

            LevelDataHelper.SelectSquad(squad);
            if (SelectionManager.IsHoldsKeyToSelect())
            {
                if (GameManager.instance.IsSelected(squad))
                {
                    GameManager.instance.DeselectUnit(squad);
                }
                else
                {
                    GameManager.instance.SelectUnitWithoutDeselect(squad);
                }
            }
            else
            {
                GameManager.instance.SelectUnit(squad, CameraManager.instance.GameCamera);
            }
            ShopToggled(elementType);
            FilterShops(squad.Type);
        }

        /// <summary>
        /// Does nothing when ElementSelected has no listeners. Without multiSelect, all squad
        /// labels are deselected and this squad becomes the selected one before its label is
        /// marked.
        /// </summary>
        public void SelectSquadLabel(Squad squad, bool multiSelect = false, bool wasClicked = false)
        {
            if (ElementSelected != null)
            {
                if (!multiSelect)
                {
                    DeselectAllSquadLabel();
                    LevelDataHelper.SelectSquad(squad);
                }
                ElementSelected(SelectionType.SQUAD, true, squad, null, wasClicked);
            }
        }

        public void SelectDispatcher()
        {
            ShopToggled(ShopType.TEAMMEMBERS);
            FilterShops(ManagementObject.ObjectType.DISPATCHER);
        }

        /// <summary>
        /// Passing null clears the district selection.
        /// </summary>
        public void SelectDistrict(District district, bool wasClicked = false)
        {
            ViewData.SelectDistrict(district, wasClicked);
        }

        /// <summary>
        /// A null district shows incidents from all districts; otherwise only incidents from that
        /// district's bounds are shown.
        /// </summary>
        public void SelectDistrictStatistic(District district)
        {
            ViewData.SelectDistrictStatistic(district);
            if (district != null)
            {
                LevelDataHelper.ShowIncidentsPerDistrict(district.DistrictBounds.id, false);
            }
            else
            {
                LevelDataHelper.ShowAllIncidents();
            }
        }

        /// <summary>
        /// The first argument of ChangeFilter is true for the squads list and false for the shops;
        /// this version also closes any shop.
        /// </summary>
        public void FilterSquads(ManagementObject.ObjectType filterMode)
        {
            ViewData.ChangeFilter(true, filterMode);
            ShopToggled(ShopType.NONE);
        }

        public void FilterShops(ManagementObject.ObjectType filterMode)
        {
            ViewData.ChangeFilter(false, filterMode);
        }

        /// <summary>
        /// The index picks a name from LevelDataHelper.Districts, and the name is looked up in the
        /// city area; nothing happens before a city area is loaded.
        /// </summary>
        public void SelectDistrict(int districtIndex)
        {
            if (LevelDataHelper.CityArea != null)
            {
                string districtName = LevelDataHelper.Districts[districtIndex];
                District district = LevelDataHelper.CityArea.GetAreaByName(districtName);
                SelectDistrict(district);
            }
        }

        /// <summary>
        /// Blocks under the progress-data reason only, so blocks added for view-only mode stay in
        /// place.
        /// </summary>
        public void LockByProgress(ProgressData progressData)
        {

            if (progressData == null)
            { //at first run we do nothing cause it is null
                return;
            }
            newSquadButtonInteractable.SetBlocking(!progressData.newSquadUnlocked, EButtonInteractableReson.ReasonProgresData);
            predefinedSquadsButtonInteractable.SetBlocking(!progressData.predefinedSquadsUnlocked, EButtonInteractableReson.ReasonProgresData);

        }

        /// <summary>
        /// Exactly one of the two bottom buttons is available: start when not in view-only mode,
        /// return-to-duty when in it.
        /// </summary>
        public void RefreshBlockingameObject()
        {
            botomStart.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
            botomReturnToDuty.SetBlocking(!viewOnly, EButtonInteractableReson.ReasonOnlyView);
        }

        /// <summary>
        /// Requests are ignored in campaign play before the first duty, and entering view-only is
        /// ignored during a call. The facilities button's interactable flag is set even when the
        /// mode does not change; everything after it runs only on an actual change.
        /// </summary>
        public void ChangeViewOnlny(bool _viewOnlny)
        {
            if (GameManager.instance.levelData.campaignData.isCampaignPlay && GameManager.instance.levelData.dutyNumber < 1)
            {
                return;
            }
            if (GameManager.instance.incidentInfo.IsCall())
            {
                if(_viewOnlny)      
                    return;
            }

            (facilitiesPanelButton as Selectable).interactable = !_viewOnlny;
            if (viewOnly != _viewOnlny)
            {
                viewOnly = _viewOnlny;

                // Time is stopped while viewing and restarted on leaving, so the running duty does
                // not advance during management.
                if (viewOnly)
                {
                    TimeController.StopGame();
                }
                else
                {
                    TimeController.UnStopGame();
                }

                // These blocks use ReasonOnlyView, so lifting them does not clear blocks set for
                // progress or career points.
                addDistrict.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
                newSquadButtonInteractable.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
                predefinedSquadsButtonInteractable.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);

                teamMemberPanel.SetBlockByOnlyViewMode(viewOnly);
                ProgressController.instance.SetBlockByOnlyViewMode(viewOnly);
                
                if (viewOnly)
                {
                    GameManager.instance.InGameUI.CloseInGameUI();
                }
                else 
                {
                    GameManager.instance.InGameUI.ShowInGameUI();
                }

                // Entering view-only shows the management panels if hidden; leaving hides them if
                // shown.
                if (viewOnly && !showManagementUI)
                {
                    ShowManagementUI();
                }
                else if (!viewOnly && showManagementUI)
                {
                    HideManagementUI();
                }

                if (viewOnlyChange != null)
                {
                    viewOnlyChange(viewOnly);
                }

                // On return to the game, the district selection and the dispatcher faces are
                // cleared.
                if (!viewOnly)// back to  game
                {
                    SelectDistrict(null);
                    if(ManagementUI.instance != null && ManagementUI.instance.DistrictsPanel != null)
                    {
                        ManagementUI.instance.DistrictsPanel.HideDispatcherFaces();
                    }

                }

                // Entering calls SetManagementClamp(false) and triggers the zoom handler at the
                // current camera height; leaving calls SetDutyClamp(false) and moves the camera
                // back to the position it had before the clamp.
                if (viewOnly)
                {
                    TryToToggleExpertBlur();
                    CameraManager.instance.GameCamera.SetManagementClamp(false);
                    CameraManager.instance.GameCamera.TriggerOnZoomChanged(CameraManager.instance.GameCamera.transform.position.y);
                }
                else
                {
                    TryToToggleExpertBlur();
                    CameraManager.instance.GameCamera.SetDutyClamp(false);
                    CameraManager.instance.GameCamera.MoveToPositionBeforeClamp(false);
                }
            }
        }

        /// <summary>
        /// Flips the blur instead of setting it, so on expert difficulty it stays paired with
        /// view-only mode only because it is called once on each mode change.
        /// </summary>
        private void TryToToggleExpertBlur()
        {
            if(LevelDataHelper.Difficulty == LevelData.Dificulty.EXPERT)
            {
                ExpertModeBlur.enabled = !ExpertModeBlur.enabled;
            }
        }

        #endregion



        /// <summary>
        /// Passes each static event, with its name, to VerifyEventHandlers.VerifyUnhooked.
        /// </summary>
        public static void VerifyHandlers()
        {
            VerifyEventHandlers.VerifyUnhooked(ShopToggled, "ShopToggled");
            VerifyEventHandlers.VerifyUnhooked(InfoToggled, "InfoToggled");
            VerifyEventHandlers.VerifyUnhooked(ElementSelected, "ElementSelected");
            VerifyEventHandlers.VerifyUnhooked(UIToggled, "UIToggled");
            VerifyEventHandlers.VerifyUnhooked(viewOnlyChange, "viewOnlyChange");
        }
    }
}
