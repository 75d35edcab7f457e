/*
 * Shows a badge with the number of objectives that are neither seen nor hidden, and hides it when
 * that number is zero. It recounts when LevelDataHelper reports changed objectives and when
 * ObjectivesPanel is shown. Since the panel marks objectives seen before raising its event,
 * opening the panel clears the badge.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.objectives;
using com.drarezo.operator112.managers;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.management.notifications
{
    public class ObjectivesNotification : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;

        private void Awake()
        {
            LevelDataHelper.GameObjectivesChanged += UpdateIcon;
            ObjectivesPanel.OnObjectivePanelShown += UpdateIcon;
            // Hidden by default, so it stays off when no level data is loaded yet.
            gameObject.SetActive(false);
            if (GameManager.instance != null && GameManager.instance.levelData != null)
            {
                UpdateIcon(GameManager.instance.levelData.allObjectives);
            }
        }

        private void OnDestroy()
        {
            LevelDataHelper.GameObjectivesChanged -= UpdateIcon;
            ObjectivesPanel.OnObjectivePanelShown -= UpdateIcon;
        }

        /// <summary>
        /// A null or empty list hides the badge. Otherwise, e.g. 3 unseen visible objectives show
        /// "3" and 0 hides it.
        /// </summary>
        private void UpdateIcon(List<GenericObjective> objectives)
        {
            if (objectives == null || objectives.Count == 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                var count = objectives.Count(objective => !objective.seen && !objective.IsHidden);
                gameObject.SetActive(count > 0);
                text.text = count.ToString();
            }
        }
    }
}
