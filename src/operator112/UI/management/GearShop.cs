/*
 * Lists the gear types the player has unlocked and can buy. The list is rebuilt from the full
 * unlocked list whenever ProgressData reports new unlocks, and it is filtered by squad type from
 * ViewData. The "ge_empty" gear is unlocked on Awake, before the first build, so it is always in
 * the list.
 */
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using static com.drarezo.operator112.gamelogic.ManagementObject;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.managers;

namespace com.drarezo.operator112.UI.management
{
    public class GearShop : ListView<GearType, GearShopLabel>
    {
        private ObjectType filterMode;

        public GearShop()
        {
            PrefabName = "NewGearGridLabel";
        }

        public void Awake()
        {
            ProgressData.UnlockedGears += UpdateGearList;
            ViewData.FilterUpdated += Filter;
            filterMode = LevelDataHelper.CurrentFilterMode;

            ProgressData progressData = GameManager.instance.levelData.progressData;
            // The unlock must happen before the UpdateGearList call below so the first build
            // already includes this entry.
            progressData.UnlockGears(new List<string>() { "ge_empty" });

            // Passes null for the new-gears argument, which UpdateGearList ignores.
            UpdateGearList(GameManager.instance.levelData.progressData.unlockedGears, null);
        }

        public void OnDestroy()
        {
            ProgressData.UnlockedGears -= UpdateGearList;
            ViewData.FilterUpdated -= Filter;
        }

        void UpdateGearList(List<GearType> gearTypes, List<GearType> newGears)
        {
            UpdateList(gearTypes);
        }

        private void Filter(bool filterSquads, ObjectType filterMode, District district)
        {
            this.filterMode = filterMode;
            UpdateFilters();
        }

        protected override bool IsFiltered(GearType element)
        {
            // Nothing is filtered when the filter is NONE or ARMY, and gear of type NONE always
            // shows. This differs from the reserve, which always hides NONE gear.
            if (filterMode == ObjectType.NONE || element.Type == ObjectType.NONE || filterMode == ObjectType.ARMY)
            {
                return false;
            }

            return element.Type != filterMode;
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
