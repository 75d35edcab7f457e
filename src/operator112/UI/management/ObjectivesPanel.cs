/*
 * Lists the level's non-hidden objectives as ObjectiveLabel rows, filtered to all, current or
 * finished by three toggles. The list reloads from GameManager level data on Awake and OnEnable,
 * and again whenever LevelDataHelper reports changed objectives. Showing the panel marks every
 * listed objective as seen before raising OnObjectivePanelShown, so listeners get an already-seen
 * list.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic;
using System;
using System.Collections.Generic;
using UnityEngine;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.utilities.extensions;
using System.Linq;

namespace com.drarezo.operator112.UI.management
{
    public class ObjectivesPanel : ListView<GenericObjective, ObjectiveLabel>
    {
        /// <summary>
        /// Raised on each enable with the objectives currently in the list.
        /// </summary>
        public static event Action<List<GenericObjective>> OnObjectivePanelShown;

        [SerializeField]
        private UiToggler allToggle;
        [SerializeField]
        private UiToggler uncompletedToggle;
        [SerializeField]
        private UiToggler completedToggle;

        /// <summary>
        /// Set only by UpdateToggleState; IsFiltered reads it.
        /// </summary>
        private ObjectivesPanelFilter filter;

        public ObjectivesPanel()
        {
            // Name of the row prefab the ListView base uses to make each ObjectiveLabel.
            PrefabName = "ObjectiveLabel";
        }

        private void Awake()
        {
            LevelDataHelper.GameObjectivesChanged += UpdateThisList;
            UpdateObjectives();
        }

        public void UpdateObjectives()
        {
            if (GameManager.instance.levelData.allObjectives != null)
                UpdateList(GameManager.instance.levelData.allObjectives.Where(o => !o.IsHidden).ToList().ReverseEnumerator());
        }

        void OnEnable()
        {
            UpdateObjectives();
            // Marking seen must come before the event so that ObjectivesNotification, counting
            // unseen objectives, drops to zero and hides.
            SetObjectivesAsSeen();
            OnObjectivePanelShown?.Invoke(elementsMap.Keys.ToList());
            uncompletedToggle.ToggleTarget();
        }

        private void SetObjectivesAsSeen()
        {
            foreach (var objective in elementsMap.Keys)
            {
                objective.seen = true;
            }
        }

        /// <summary>
        /// Toggles are checked in order, so uncompleted wins if both it and completed read as
        /// toggled. ALL applies only when neither does.
        /// </summary>
        public void UpdateToggleState()
        {
            if (uncompletedToggle.IsToggled())
            {
                filter = ObjectivesPanelFilter.CURRENT;
            }
            else if (completedToggle.IsToggled())
            {
                filter = ObjectivesPanelFilter.COMPLETED;
            }
            else
            {
                filter = ObjectivesPanelFilter.ALL;
            }
            UpdateFilters();
        }

        protected override bool IsFiltered(GenericObjective element)
        {
            switch (filter)
            {
                case ObjectivesPanelFilter.ALL:
                    return false;
                case ObjectivesPanelFilter.CURRENT:
                    // CURRENT returns true for every state except IN_PROGRESS.
                    return element.CompletionState != ObjectiveCompletionState.IN_PROGRESS;
                case ObjectivesPanelFilter.COMPLETED:
                    // COMPLETED returns true only for IN_PROGRESS, so both completed and failed
                    // objectives pass it.
                    return element.CompletionState == ObjectiveCompletionState.IN_PROGRESS;
            }
            return false;
        }

        private void OnDestroy()
        {
            // Unsubscribing matters because the event is static and would otherwise keep calling
            // into this destroyed panel.
            LevelDataHelper.GameObjectivesChanged -= UpdateThisList;
        }

        /// <summary>
        /// Hidden objectives are dropped here too, then filters are reapplied to the refreshed
        /// rows.
        /// </summary>
        public void UpdateThisList(IEnumerable<GenericObjective> list)
        {
            UpdateList(list.Where(o => !o.IsHidden));
            UpdateFilters();
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
