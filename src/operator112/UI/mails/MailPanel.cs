/*
 * Lists MailInstance entries as MailLabel rows and filters them with three toggles. The list is
 * rebuilt from the level data's mails on Awake, on OnEnable and whenever LevelDataHelper raises
 * MailsUpdated, and that subscription is dropped on destroy. UpdateToggleState maps the toggles to
 * a MailFilter, collapses every row when the filter changes and then reapplies the filters.
 */
using UnityEngine;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.mails
{
    public class MailPanel : ListView<MailInstance, MailLabel>
    {
        [SerializeField]
        private UiToggler allToggle;

        [SerializeField]
        private UiToggler unreadToggle;

        [SerializeField]
        private UiToggler readToggle;

        private Toggle activeToggle;

        /// <summary>
        /// Current filter; UpdateToggleState compares it with the previous value to decide whether
        /// rows collapse.
        /// </summary>
        private MailFilter filter;

        public MailPanel()
        {
            PrefabName = "MailHeadlineLabel";
        }
        
        private void Awake()
        {
            // The subscription is made before the initial fill so no later update is missed.
            LevelDataHelper.MailsUpdated += UpdateList;

            if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.levelData != null)
            {
                UpdateList(MonoBehaviourSingleton<GameManager>.instance.levelData.mails);
            }  
        }

        public void UpdateToggleState()
        {
            MailFilter oldFilter = this.filter;
            // Unread is tested before read, so if both report toggled, unread wins; if neither
            // does, all mails are shown.
            if (this.unreadToggle.IsToggled())
            {
                this.filter = MailFilter.UNREAD;
            }
            else if (this.readToggle.IsToggled())
            {
                this.filter = MailFilter.READ;
            }
            else
            {
                this.filter = MailFilter.ALL;
            }

            // Rows collapse only on a real change, so reselecting the same filter keeps an open
            // mail open.
            if (oldFilter != this.filter) 
            {
                CollapseImmediatelyAllMails();
            }

            UpdateFilters();
        }

        private void CollapseImmediatelyAllMails()
        {
            foreach (MailLabel ml in this.elementsMap.Values)
            {
                ml.collapseCtrl.CollapseImmediately();
                ml.MyCollapseImmediately();
            }
        }

        private void OnEnable()
        {
            if (MonoBehaviourSingleton<GameManager>.instance != null && MonoBehaviourSingleton<GameManager>.instance.levelData != null)
            {
                UpdateList(MonoBehaviourSingleton<GameManager>.instance.levelData.mails);
            }
        }

        protected override bool CanWaitTimeUpdateElement()
        {
            return false;
        }

        protected override bool IsFiltered(MailInstance element)
        {
            // Deleted mails stay hidden under every filter.
            if (element.deleted)
            {
                return true;
            }

            switch (filter)
            {
                case MailFilter.ALL:
                    return false;
                case MailFilter.READ:
                    // True means hidden: the read filter hides unseen mails and the unread filter
                    // hides seen ones.
                    return !element.seen;
                case MailFilter.UNREAD:
                    return element.seen;
            }
            return false;
        }

        void OnDestroy() 
        {
            LevelDataHelper.MailsUpdated -= UpdateList;
        }
    }
}
