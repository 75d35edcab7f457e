/*
 * Shows the level's squads as a filterable list of NewSquadLabel rows. Awake subscribes to
 * squad-list updates and filter changes, and fills the list at once when level data already
 * exists; OnDestroy removes both handlers. Squad updates rebuild the list in reverse order and can
 * scroll to the bottom. Filter changes store a district and an object type, which IsFiltered
 * applies to each squad.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using System;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class SquadsPanel : ListView<Squad, NewSquadLabel>
    {
        private ManagementObject.ObjectType filterMode;
        private District district;
        [SerializeField]
        private ScrollRect scrollRect;

        private void Awake()
        {
            LevelDataHelper.SquadListUpdate += UpdateSquadList;
            ViewData.FilterUpdated += Filter;
            if (GameManager.instance != null && GameManager.instance.levelData != null)
            {
                UpdateSquadList(GameManager.instance.levelData.squads, false);
            }
        }

        private void OnDestroy()
        {
            LevelDataHelper.SquadListUpdate -= UpdateSquadList;
            ViewData.FilterUpdated -= Filter;
            
        }

        private void UpdateSquadList(List<Squad> squads, bool scrollDown)
        {
            // Reversed so the last squad in the level's list becomes the first row.
            List<Squad> reversed = squads.ReverseEnumerator().ToList();
            
            UpdateList(reversed);
            if (scrollDown)
            {
                // When the optimization flag is off, the layout is rebuilt first so the scroll
                // position is applied to the content's updated size.
                if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ContentRoot.GetComponent<RectTransform>());
                }
                // A vertical normalized position of 0 is the bottom of the scroll rect.
                scrollRect.verticalNormalizedPosition = 0;
            }

        }

        [Obsolete("Use CenterOnItem function from ListViewAbstract")]
        public void SnapSquadScrollRectTo(RectTransform target)
        {
            RectTransform contentRoot = ContentRoot.GetComponent<RectTransform>();

            var contentRootScrollRectLocalPos = scrollRect.transform.InverseTransformPoint(target.position);
            
            float curHeight = 0;
            
            float contentRootHeight = contentRoot.rect.height;
            if (target.position.y > contentRootHeight / 2f)
            {
                curHeight = target.rect.height;
            }

            var position = (Vector2)scrollRect.transform.InverseTransformPoint(contentRoot.position) - (Vector2)contentRootScrollRectLocalPos;
           
            position = new Vector2(position.x, position.y - curHeight);
            contentRoot.anchoredPosition = position;
            if (!Config.instance.devConfig.optimizationConfig.turnOffLayoutOnIncidentListTagDefault)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
            }
        }

        private void Filter(bool filterSquads, ManagementObject.ObjectType filterMode, District district)
        {
            if (filterSquads)
            {
                this.district = district;
                // ARMY and CIVILIAN are not used as squad filters: the district is kept, and the
                // mode is replaced by NONE and passed back through ViewData.ChangeFilter.
                if (filterMode == ManagementObject.ObjectType.ARMY ||
                    filterMode == ManagementObject.ObjectType.CIVILIAN)
                {
                    filterMode = ManagementObject.ObjectType.NONE;
                    ViewData.ChangeFilter(true, filterMode);
                }
                else
                {
                    this.filterMode = filterMode;
                    UpdateFilters();
                }
            }
        }

        /// <summary>
        /// Returns true to hide a squad. With NONE, only the district applies, and no district
        /// hides nothing. Otherwise the type must match and, when a district is set, so must the
        /// squad's district. Example: type X with district D hides a type X squad from another
        /// district.
        /// </summary>
        protected override bool IsFiltered(Squad squad)
        {
            if (filterMode == ManagementObject.ObjectType.NONE)
                return district != null && !(squad.districtId == district.DistrictBounds.id);

            if (district != null)
                return squad.Type != filterMode || !(squad.districtId == district.DistrictBounds.id);

            return !(squad.Type == filterMode);
        }

        public void ClearAllWarningMassages()
        {
            // Labels flagged to keep their warning until validation are skipped.
            foreach (var label in elementsMap.Where(e => !e.Value.WarningNeedToStayTillValidation))
            {
                label.Value.SetWarningMessage(string.Empty);
            }
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }

        public ScrollRect GetScrollRect()
        {
            return scrollRect;
        }
    }
}
