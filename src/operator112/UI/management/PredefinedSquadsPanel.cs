/*
 * Keeps the shop list of predefined squads, showing only squads that progress has unlocked,
 * filtered by type and sorted on request. Every predefined squad starts in waitingSquads and moves
 * once into unlockedSquads when IsAvailable passes for the current progress. The panel rechecks on
 * feature, vehicle and gear unlocks, but only after predefined squads themselves are unlocked.
 * Each time squads unlock, the list is rebuilt and unbuyable cards are moved to the end. Money
 * changes only refresh the button look of each card.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using VehiclePanel = com.drarezo.operator112.UI.management.VehiclePanel;

namespace com.drarezo.operator112.UI.management
{
    public class PredefinedSquadsPanel : ListView<PredefinedSquad, PredefinedSquadLabel>
    {
        private ManagementObject.ObjectType filterMode = ManagementObject.ObjectType.NONE;
        /// <summary>
        /// A set, so a squad already unlocked is never listed twice.
        /// </summary>
        private HashSet<PredefinedSquad> unlockedSquads = new HashSet<PredefinedSquad>();
        public VehicleReserve predefinedSquads;

        /// <summary>
        /// Cached progress flags that CheckIfSomethingChanged compares against; all start false.
        /// </summary>
        private bool advancedTeamMembers = false;
        private bool dog = false;
        private bool robot = false;
        private bool squadsUnlocked = false;
        /// <summary>
        /// Loaded lazily on the first availability check and shrunk as squads unlock.
        /// </summary>
        private List<PredefinedSquad> waitingSquads;

        private void Awake()
        {
            ViewData.FilterUpdated += Filter;
            LevelDataHelper.PredefinedSquadListUpdate += UpdatePredefinedSquadList;
            LevelDataHelper.MoneyUpdated += UpdateBuyButtonMaterial;
            ProgressData.UnlockedVehicles += OnVehiclesUnlocked;
            ProgressData.UnlockedGears += OnGearsUnlocked;
            ProgressData.UnlockedFeatures += UpdateProgress;

            VehiclesSelector.UpdateVehicleShopSortOrder += Sort;
        }

        private void Start()
        {
            var levelData = LevelDataHelper.GetLevelData();
            // Without level data nothing is checked here, and the list waits for an
            // UnlockedFeatures event.
            if (levelData != null)
                UpdateProgress(levelData.progressData);
        }

        private void LoadWaitingSquads()
        {
            if (waitingSquads == null)
                waitingSquads = new List<PredefinedSquad>(GameContent.instance.GetPredefinedSquads());
        }

        private void OnDestroy()
        {
            ViewData.FilterUpdated -= Filter;
            LevelDataHelper.PredefinedSquadListUpdate -= UpdatePredefinedSquadList;
            LevelDataHelper.MoneyUpdated -= UpdateBuyButtonMaterial;
            ProgressData.UnlockedVehicles -= OnVehiclesUnlocked;
            ProgressData.UnlockedGears -= OnGearsUnlocked;
            ProgressData.UnlockedFeatures -= UpdateProgress;

            VehiclesSelector.UpdateVehicleShopSortOrder -= Sort;
        }

        /// <summary>
        /// The amount is unused; any money change just refreshes every card's button material.
        /// </summary>
        private void UpdateBuyButtonMaterial(int amount)
        {
            foreach (var label in elementsMap.Values)
            {
                label.SetAssignButtonMaterial();
            }
        }

        private void UpdatePredefinedSquadList()
        {
            UpdateList(unlockedSquads);

            // Each card is rebuilt, and an unbuyable one is made the last child so it sorts below
            // the buyable cards in the layout.
            foreach (var predefinedSquadLabel in this.elementsMap.Values)
            {
                predefinedSquadLabel.UpdateElement(predefinedSquadLabel.Element);
                if (!predefinedSquadLabel.buyable)
                    predefinedSquadLabel.transform.SetAsLastSibling();
            }
        }

        private void UpdateProgress(ProgressData progressData)
        {
            try
            {
                // While predefined squads are locked the cached flags stay unchanged, so
                // squadsUnlocked also stays false and vehicle or gear unlocks do nothing.
                if (!progressData.predefinedSquadsUnlocked)
                    return;

                if (CheckIfSomethingChanged(progressData))
                    CheckPredefinedSquadsAvailability(progressData);
            }
            catch (Exception e)
            {
                Debug.LogError("exceptiontry catch durning PredefinedSquadsPanel.cs");
                Debug.LogException(e);
            }
        }

        private void CheckPredefinedSquadsAvailability(ProgressData progressData)
        {
            LoadWaitingSquads();
            var updated = false;
            // Walks backwards so RemoveAt does not shift squads that have not been checked yet.
            for (var i = waitingSquads.Count - 1; i >= 0; i--)
            {
                // One failing squad is logged and skipped without stopping the checks on the rest.
                try
                {
                    if (waitingSquads[i].IsAvailable(progressData))
                    {
                        unlockedSquads.Add(waitingSquads[i]);
                        waitingSquads.RemoveAt(i);
                        updated = true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("PredefineSquads unlockedSquads try catch");
                    Debug.LogException(e);
                }

            }

            // The list is rebuilt only when at least one squad moved.
            if (updated)
                UpdatePredefinedSquadList();
        }

        /// <summary>
        /// Returns true and stores the new values when any of the four flags differ. The first call
        /// after squads unlock therefore always returns true, because squadsUnlocked starts false.
        /// </summary>
        private bool CheckIfSomethingChanged(ProgressData progressData)
        {
            if (progressData.advancedMembersUnlock != advancedTeamMembers ||
                progressData.predefinedSquadsUnlocked != squadsUnlocked ||
                progressData.dogUnlock != dog ||
                progressData.defuseRobotUnlock != robot)
            {
                advancedTeamMembers = progressData.advancedMembersUnlock;
                squadsUnlocked = progressData.predefinedSquadsUnlocked;
                dog = progressData.dogUnlock;
                robot = progressData.defuseRobotUnlock;
                return true;
            }

            return false;
        }

        public void OnVehiclesUnlocked(List<VehicleInstance> availableVehicles)
        {
            if (squadsUnlocked)
                CheckPredefinedSquadsAvailability(LevelDataHelper.GetLevelData().progressData);
        }

        public void OnGearsUnlocked(List<GearType> availableGears, List<GearType> newGears)
        {
            if (squadsUnlocked)
                CheckPredefinedSquadsAvailability(LevelDataHelper.GetLevelData().progressData);
        }

        private void Filter(bool filterSquads, ManagementObject.ObjectType filterMode, worldmaker.data.District district)
        {
            this.filterMode = filterMode;
            UpdateFilters();
        }

        protected override bool IsFiltered(PredefinedSquad squad)
        {
            // NONE shows every squad; any other mode hides squads whose type differs from it.
            if (filterMode == ManagementObject.ObjectType.NONE)
                return false;
            
            return squad.type != filterMode;
        }

        private void Sort(VehiclePanel.SortOrder sortOrder)
        {
            // The order is stored in VehiclePanel's static VehicleSortOrder, and SortingToggle
            // then re-sorts this list.
            VehiclePanel.VehicleSortOrder = sortOrder;
            SortingToggle(true);
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
