/*
 * Filter button for either the squad list or the shop list, as chosen by isShop. A click forwards
 * its filter mode to ManagementController. The button shows its selection dot when a filter update
 * matches its mode.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.worldmaker.data;
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public class SquadFilterButton : FilterButton
    {
        [SerializeField]
        private bool isShop;
        
        private GameObject SelectionDot;
        
        private void Awake()
        {
            // The selection dot must be the first child of this button.
            SelectionDot = transform.GetChild(0).gameObject;
            ViewData.FilterUpdated += HandleFilterChange;
        }

        private void OnDestroy()
        {
            ViewData.FilterUpdated -= HandleFilterChange;
        }

        protected override void Trigger()
        {
            if (isShop)
            {
                ManagementController.instance.FilterShops(filterMode);
            }
            else
            {
                ManagementController.instance.FilterSquads(filterMode);
            }
        }

        private void HandleFilterChange(bool filterSquads, ManagementObject.ObjectType filterMode, District district)
        {
            // Shop buttons react to every filter update; squad buttons react only to squad filter
            // updates.
            if (filterSquads || isShop)
            {
                // The dot also lights for NONE, so every button appears selected when no filter is
                // applied.
                SelectionDot.SetActive(filterMode == this.filterMode || filterMode == ManagementObject.ObjectType.NONE);
            }
        }
    }
}
