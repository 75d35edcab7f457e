/*
 * Lists the gear types currently in reserve, using the same label prefab as the shop. It rebuilds
 * the whole list whenever any gear count changes, and it hides entries according to the squad-type
 * filter from ViewData.
 */
using com.drarezo.operator112.gamelogic;
using static com.drarezo.operator112.gamelogic.ManagementObject;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.operator112.gamelogic.equipment;

namespace com.drarezo.operator112.UI.management
{
    public class GearReserve : ListView<GearType, GearLabel>
    {
        private ObjectType filterMode;

        public GearReserve()
        {
            PrefabName = "NewGearGridLabel";
        }

        public void Awake()
        {
            LevelDataHelper.GearUpdated += UpdateGearList;
            ViewData.FilterUpdated += Filter;
            // Starts from the current global filter so the first build matches the rest of the UI.
            filterMode = LevelDataHelper.CurrentFilterMode;
            UpdateList(LevelDataHelper.GetReserveGearTypes());
        }

        public void OnDestroy()
        {
            LevelDataHelper.GearUpdated -= UpdateGearList;
            ViewData.FilterUpdated -= Filter;
        }

        void UpdateGearList(GearType gearType, int count)
        {
            // The event's gear type and count are not used. The reserve list is fetched again in
            // full, and filters are applied again.
            UpdateList(LevelDataHelper.GetReserveGearTypes());
            UpdateFilters();
        }

        private void Filter(bool filterSquads, ObjectType filterMode, District district)
        {
            this.filterMode = filterMode;
            UpdateFilters();
        }

        protected override bool IsFiltered(GearType element)
        {
            // Gear of type NONE is always treated as filtered in the reserve, whatever the filter
            // mode.
            if (element.Type == ObjectType.NONE)
            {
                return true;
            }

            // A NONE filter mode lets every other gear through.
            if (filterMode == ObjectType.NONE || element.Type == ObjectType.NONE)
            {
                return false;
            }

            // Any other filter mode keeps only gear whose type matches it exactly.
            return element.Type != filterMode;
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
