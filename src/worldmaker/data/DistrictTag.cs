/*
 * Links a clickable district polygon to its District. Clicks select the district or its
 * statistics, depending on the open management panel, and hover is broadcast through ViewData.
 * Every tag listens to that broadcast and switches its own border between the selected and default
 * colors. Init must run before any input arrives.
 */
using UnityEngine;
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.management;

namespace com.drarezo.worldmaker.data
{
    public class DistrictTag : MonoBehaviour, IClickable
    {
        private District district;
        private int order;
        public bool districtSelectedOnce = false;

        public void Init(District district)
        {
            this.district = district;
            // The click order is 1000, or 1001 for water districts, and GetOrder returns it.
            order = 1000 + (district is WaterDistrict ? 1 : 0);
        }

        private void Awake()
        {
            ViewData.DistrictTagMouseOverEvent += new ViewData.DistrictSelection(ChangeBorderColor);
        }

        /// <summary>
        /// Removing a new delegate for the same method and target undoes the subscription made in
        /// Awake.
        /// </summary>
        private void OnDestroy()
        {
            ViewData.DistrictTagMouseOverEvent -= new ViewData.DistrictSelection(ChangeBorderColor);
        }

        public void LeftMouseButtonClick()
        {
            // On the Steam Deck, a pending mouse-up first runs the map right-click handling;
            // SelectDistrict runs only once WaitForSingleClick calls back.
            if (UserInput.steamDeckStatic)
            {
                if (GameManager.instance.userInput.WasMouseup)
                    GameManager.instance.userInput.MapRmbClick();
            }
            StartCoroutine(GameManager.instance.userInput.WaitForSingleClick(0, new System.Action(SelectDistrict)));
        }

        public void RightMouseButtonClick()
        {
            GameManager.instance.userInput.MapRmbClick();
        }

        public float GetOrder()
        {
            return order;
        }

        public void SelectDistrict()
        {
            if (ManagementUI.instance.CurrentInfo == InfoType.DISTRICTS)
            {
                ManagementController.instance.SelectDistrict(district, true);
            }
            else if (ManagementUI.instance.CurrentInfo == InfoType.INCIDENTS_STATS)
            {
                ManagementController.instance.SelectDistrictStatistic(district);
            }
        }

        public void MouseOver()
        {
            // Hover is broadcast only while the districts or incident statistics panel is open;
            // MouseOut always clears it with null.
            if (ManagementUI.instance.CurrentInfo == InfoType.DISTRICTS || ManagementUI.instance.CurrentInfo == InfoType.INCIDENTS_STATS)
            {
                ViewData.DistrictTagMouseOver(district);
            }
        }

        public void MouseOut()
        {
            ViewData.DistrictTagMouseOver(null);
        }

        //subscribed for ViewData.DistrictTagMouseOverEvent event
        private void ChangeBorderColor(District district, bool wasClicked)
        {
            // Every tag gets each broadcast. A tag that was highlighted resets to its default
            // color when another district or null is broadcast. The flag is never cleared, so this
            // reset repeats for each later event. A broadcast for the tag's own district applies
            // the selected color.
            if (districtSelectedOnce && district != this.district)
            {
                this.district.ChangeBorderColor();
            }
            else
            {
                if (district != null && district == this.district)
                {
                    this.district.ChangeBorderColor(this.district.selectedBoarderColor);
                    districtSelectedOnce = true;
                }
            }
        }
    }
}
