/*
 * Keeps the management screen's shop, reserve, hospital and pandemic lists in step with level
 * data. Awake subscribes to static LevelDataHelper, ViewData and MemberSelector events and
 * OnDestroy removes the same handlers, while each handler forwards a list update, filter change or
 * sort order to the matching child view. When level data already exists, Awake also fills the
 * lists once, so they are correct before any event fires. The hospital and pandemic views are
 * shown only while their lists are non-empty, and the pandemic view stays hidden when
 * DLCInfo.PANDEMIC is false.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.teammembers;
using System.Collections.Generic;
using com.drarezo.operator112.managers;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.utils;
using com.drarezo.utilities.dlc;

namespace com.drarezo.operator112.UI.management
{
    public class TeamMemberPanel : MonoBehaviour
    {
        public enum SortOrder
        {
            Type, Price, Upkeep, Driving,
            skillPolice, Suspects, Injured, Critically_injured, Fire, Technical, Search, Bomb
        }

        /// <summary>
        /// Static, so it is shared by every panel instance; Sort writes it before asking any list
        /// to re-sort.
        /// </summary>
        public static SortOrder MembersSortOrder;

        #region vars

        public TeamMemberShop TeamMemberShop;
        public TeamMemberReserve TeamMemberReserve;
        public TeamMemberHospital TeamMemberHospital;
        public TeamMemberPandemic TeamMemberPandemic;
        public GameObject SortingPanel;

        public GameObjectSetActivetveChange teamMemberShopGameObjectSetActivetveChange;

        private bool viewOnly;
        #endregion

        private void Awake()
        {
            ViewData.FilterUpdated += Filter;
            LevelDataHelper.UpdateTeamMemberShop += UpdateShop;
            LevelDataHelper.UpdateTeamMemberReserve += UpdateReserve;
            LevelDataHelper.UpdateTeamMemberHospitalized += UpdateHospitalized;
            LevelDataHelper.UpdateTeamMemberPandemic += UpdatePandemic;
            MemberSelector.UpdateMembersShopSortOrder += Sort;

            // With no GameManager or level data yet, the initial fill is skipped and the lists
            // wait for the update events.
            if (GameManager.instance != null && GameManager.instance.levelData != null)
            {
                LevelData ld = GameManager.instance.levelData;
                UpdateShop(ld.buyableMembers);
                UpdateReserve(ld.ReserveMembers);
                UpdateHospitalized(ld.injuredMembers);

                if (DLCInfo.PANDEMIC)
                {
                    UpdatePandemic(ld.pandemicIllMembers);
                }
                else
                {
                    // Hidden once here; UpdatePandemic also returns early without the DLC, so
                    // nothing in this class shows the view again.
                    TeamMemberPandemic.gameObject.SetActive(false);
                }
            }

            // Only shop and reserve take the current filter at start; hospital and pandemic keep
            // theirs until the first Filter call.
            TeamMemberShop.FilterMode = LevelDataHelper.CurrentFilterMode;
            TeamMemberReserve.FilterMode = LevelDataHelper.CurrentFilterMode;
        }

        private void OnDestroy()
        {
            ViewData.FilterUpdated -= Filter;
            LevelDataHelper.UpdateTeamMemberShop -= UpdateShop;
            LevelDataHelper.UpdateTeamMemberReserve -= UpdateReserve;
            LevelDataHelper.UpdateTeamMemberHospitalized -= UpdateHospitalized;
            MemberSelector.UpdateMembersShopSortOrder -= Sort;
            LevelDataHelper.UpdateTeamMemberPandemic -= UpdatePandemic;
        }

        private void UpdateShop(List<PersonResource> shopList)
        {
            TeamMemberShop.UpdateList(shopList);
        }

        private void UpdateReserve(List<PersonResource> reserveList)
        {
            TeamMemberReserve.UpdateList(reserveList);
        }

        private void UpdateHospitalized(List<TeamMember> hospitalizedList)
        {
            // Null and empty lists both hide the hospital view, and the list is still passed to
            // UpdateList either way.
            if (hospitalizedList != null && hospitalizedList.Count > 0)
            {
                TeamMemberHospital.gameObject.SetActive(true);
            }
            else
            {
                TeamMemberHospital.gameObject.SetActive(false);
            }
            TeamMemberHospital.UpdateList(hospitalizedList);
        }

        private void UpdatePandemic(List<TeamMember> pandemicIllList)
        {
            if (!DLCInfo.PANDEMIC)
                return;

            if (pandemicIllList != null && pandemicIllList.Count > 0)
            {
                TeamMemberPandemic.gameObject.SetActive(true);
            }
            else
            {
                TeamMemberPandemic.gameObject.SetActive(false);
            }

            TeamMemberPandemic.UpdateList(pandemicIllList);
        }

        private void Filter(bool filterSquads, ManagementObject.ObjectType filterMode, worldmaker.data.District district)
        {
            // The sorting controls are hidden while dispatchers are shown and visible for every
            // other mode; each list gets the new mode before its UpdateFilters call.
            SortingPanel.SetActive(filterMode != ManagementObject.ObjectType.DISPATCHER);
            TeamMemberShop.FilterMode = filterMode;
            TeamMemberShop.UpdateFilters();
            TeamMemberReserve.FilterMode = filterMode;
            TeamMemberReserve.UpdateFilters();
            TeamMemberHospital.FilterMode = filterMode;
            TeamMemberHospital.UpdateFilters();
            TeamMemberPandemic.FilterMode = filterMode;
            TeamMemberPandemic.UpdateFilters();
        }

        public void SetBlockByOnlyViewMode(bool _viewOnly)
        {
            viewOnly = _viewOnly;
            // Only the shop's object is blocked, under the view-only reason; the other lists are
            // left untouched.
            teamMemberShopGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
        }

        private void Sort(SortOrder sortOrder)
        {
            MembersSortOrder = sortOrder;

            TeamMemberShop.SortingToggle(true);
            TeamMemberReserve.SortingToggle(true);
            TeamMemberHospital.SortingToggle(true);
            TeamMemberPandemic.SortingToggle(true);
        }
    }
}
