/*
 * One category row: it shows the category's totals and hands its per-type stats to
 * incidentsTypeContainer, whose content root starts hidden. Pointer hover raises the CanvasGroup
 * alpha from 0.2 to 0.6, and leaving restores 0.2.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI.management
{
    public class IncidentsTypeCategoryLabel : ListElement<IncidentsTypeCategory>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI incidentsCategory;
        [SerializeField] private TextMeshProUGUI popularity;
        [SerializeField] private TextMeshProUGUI occurences;
        [SerializeField] private TextMeshProUGUI resolved;
        [SerializeField] private TextMeshProUGUI efficiency;
        [SerializeField] private IncidentsTypeContainer incidentsTypeContainer;
        [SerializeField] private CanvasGroup canvasGroup;

        private bool clicked = false;

        private const float initialOpacity = 0.2f;
        private const float selectedOpacity = 0.6f;

        private void Awake()
        {
            incidentsTypeContainer.ContentRoot.gameObject.SetActive(false);
            SetInitialOpacity();
        }

        private void SetInitialOpacity()
        {
            canvasGroup.alpha = initialOpacity;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            canvasGroup.alpha = selectedOpacity;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetInitialOpacity();
        }

        /// <summary>
        /// Clicks do nothing; the handler only satisfies IPointerClickHandler.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
        }

        protected override void UpdateElementData(IncidentsTypeCategory incidentCategory)
        {
            incidentsCategory.text = incidentCategory.category;
            popularity.text = string.Format("{0:0}%", incidentCategory.popularity);
            occurences.text = string.Format("{0}", incidentCategory.occurences);
            resolved.text = string.Format("{0}", incidentCategory.resolved);
            // Efficiency is resolved over occurrences as a whole percent, e.g. 3 of 4 gives "75%";
            // no occurrences gives "0%" instead of dividing by zero.
            efficiency.text = string.Format("{0:0}%", (incidentCategory.occurences != 0 ? ((float)incidentCategory.resolved / (float)incidentCategory.occurences) * 100 : 0.0f));

            // Passes the shared stats list on, so the type rows show the popularity values
            // IncidentsPanel set on them.
            incidentsTypeContainer.UpdateIncidentStats(incidentCategory.incidentsInCategory);
        }
    }
}
