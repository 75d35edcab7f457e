/*
 * Collapsible panel listing incidents as IncidentListTag rows, built by the base ListView from the
 * "IncidentListTag" prefab. The expand and arrow buttons both call OpenCloseList. The expanded
 * flag drives the Animator's "IsShown" bool, mirrors the arrow, and blocks whichever button
 * doesn't apply. Ending a duty collapses the panel and remembers whether it was open, so the next
 * duty start can reopen it. View-only mode blocks both buttons and collapses the panel.
 * GameManager refreshes the rows through UpdateListIfOpened only while the panel is open, unless
 * forced.
 */
namespace com.drarezo.operator112.UI.ingame
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using System.Collections.Generic;
    using com.drarezo.operator112.util;
    using managers;
    using com.drarezo.operator112.gamelogic;
    using utilities.extensions;
    using com.drarezo.operator112.UI.common;
    using com.drarezo.operator112.gamelogic.incidents;
    using com.drarezo.operator112.utils;
    using static gamelogic.ManagementObject;
    using gamelogic.onsite;

    public class IncidentsList : ListView<Incident, IncidentListTag>
    {
        [SerializeField] Button expandButton;
        [SerializeField] Button arrowButton;
        [SerializeField] GameObjectSetActivetveChange expandButtonGameObjectSetActivetveChange;
        [SerializeField] ButtonInteractableChange arrowButtonButtonInteractableChange;
        private bool expanded = false;
        private bool wasExpandedLastDuty;
        public IncidentsList() : base()
        {
            this.PrefabName = "IncidentListTag";
        }

        private void Start()
        {
            ButtonAssignment.Assign(expandButton, OpenCloseList, ClickType.SHOW);
            ButtonAssignment.Assign(arrowButton, OpenCloseList, ClickType.HIDE);

            MonoBehaviourSingleton<GameManager>.instance.DutyStarted += StartDutyListOpen;
            MonoBehaviourSingleton<GameManager>.instance.DutyEnded += EndDutyListClose;

            ManagementController.viewOnlyChange += ManagementController_viewOnlyChange;
        }

        private void ManagementController_viewOnlyChange(bool viewOnly)
        {
            // View-only blocking uses its own reason key, separate from the Reason3 key that
            // tracks the expanded state.
            expandButtonGameObjectSetActivetveChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
            arrowButtonButtonInteractableChange.SetBlocking(viewOnly, EButtonInteractableReson.ReasonOnlyView);
            if (viewOnly && expanded)
            {
                SetToAnimatorAndOthers(false);
            }
        }

        private void OnDestroy()
        {
            if (MonoBehaviourSingleton<GameManager>.instance != null)
            {
                MonoBehaviourSingleton<GameManager>.instance.DutyStarted -= StartDutyListOpen;
                MonoBehaviourSingleton<GameManager>.instance.DutyEnded -= EndDutyListClose;
            }
            ManagementController.viewOnlyChange -= ManagementController_viewOnlyChange;
        }

        private void OpenCloseList()
        {
            // Opening requests a fresh list from GameManager and recounts police, medical and fire
            // units on every tag, so the badges are current when the panel appears.
            expanded = !expanded;
            SetToAnimatorAndOthers(expanded);
            if (expanded)
            {
                MonoBehaviourSingleton<GameManager>.instance.UpdateIncidentList(true);

                foreach (var i in elementsMap)
                {
                    i.Value.UpdateUnitCount(null, ManagementObject.ObjectType.POLICE);
                    i.Value.UpdateUnitCount(null, ManagementObject.ObjectType.MEDICAL);
                    i.Value.UpdateUnitCount(null, ManagementObject.ObjectType.FIRE);
                }
            }
        }

        private void SetToAnimatorAndOthers(bool _expanded)
        {
            // Negates the arrow's x scale on every call, mirroring it once per state change.
            expanded = _expanded;
            GetComponent<Animator>().SetBool("IsShown", expanded);
            arrowButton.transform.localScale = new Vector3(-arrowButton.transform.localScale.x, arrowButton.transform.localScale.y, arrowButton.transform.localScale.z);
            // The expand button is blocked while open and the arrow while closed.
            expandButtonGameObjectSetActivetveChange.SetBlocking(expanded, EButtonInteractableReson.Reason3);
            arrowButtonButtonInteractableChange.SetBlocking(!expanded, EButtonInteractableReson.Reason3);
        }

        private void StartDutyListOpen()
        {
            // Reopens only if the panel was open at the last duty end. Because EndDutyListClose
            // set expanded to false, OpenCloseList flips it back to true.
            if (!wasExpandedLastDuty)
            {
                return;
            }
            OpenCloseList();
        }

        private void EndDutyListClose()
        {
            expandButtonGameObjectSetActivetveChange.SetBlocking(false, EButtonInteractableReson.Reason3);
            arrowButtonButtonInteractableChange.SetBlocking(true, EButtonInteractableReson.Reason3);
            // Sets the arrow's x scale to -1 outright instead of negating it, fixing the collapsed
            // orientation whatever flips came before.
            arrowButton.transform.localScale = new Vector3(-1f, arrowButton.transform.localScale.y, arrowButton.transform.localScale.z);
            // The open state is saved before it is cleared, for StartDutyListOpen.
            wasExpandedLastDuty = expanded;
            expanded = false;
            GetComponent<Animator>().SetBool("IsShown", expanded);
        }

        public void ChangeIncidentsIds(List<Incident> incidents)
        {
            UpdateList(incidents);
        }

        internal void UpdateIncidentTagIcon(Incident incident)
        {
            // An incident without a tag is ignored here, unlike in UpdateIncidentName, which
            // indexes the map directly.
            if (elementsMap.ContainsKey(incident))
            {
                elementsMap[incident].UpdateIcon();
            }
        }

        internal void UpdateIncidentName(Incident incident)
        {
            elementsMap[incident].UpdateElement(incident);
        }

        public void UpdateListIfOpened(List<Incident> incidentList, bool force)
        {
            if (expanded || force) UpdateList(incidentList);
        }
        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }
    }
}
