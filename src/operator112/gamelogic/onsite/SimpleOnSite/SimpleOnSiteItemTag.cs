/*
 * Shows one onsite item as a tag: a work icon, or a person photo with an optional weapon icon,
 * plus a lock when the item is blocked. Pointer enter and exit are forwarded through
 * OnMouseEntered and OnMouseLeft so the panel can draw or clear lines.
 */
using System;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSiteItemTag : ListElement<OnsiteItemObject>, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject person;

        [SerializeField] private GameObject work;

        [SerializeField] private GameObject weapon;

        [SerializeField] private GameObject lockIcon;

        [SerializeField] private PersonImageProxy photoProxy;

        [SerializeField] private Image weaponIcon;

        [SerializeField] private Image workIcon;

        private RectTransform rectTransform;

        /// <summary>
        /// Fetched from the GameObject on first use, then cached.
        /// </summary>
        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                    rectTransform = gameObject.GetComponent<RectTransform>();
                return rectTransform;
            }
        }

        /// <summary>
        /// Items that are neither IncidentWork nor IncidentPerson leave the person and work parts
        /// as they were; only the lock is updated.
        /// </summary>
        protected override void UpdateElementData(OnsiteItemObject element)
        {
            if (element.onsiteItem is IncidentWork)
                UpdateWork(element.onsiteItem as IncidentWork);
            else if (element.onsiteItem is IncidentPerson)
                UpdatePerson(element.onsiteItem as IncidentPerson);

            lockIcon.SetActive(element.IsBlocked);
        }

        private void UpdateWork(IncidentWork onsiteWork)
        {
            person.SetActive(false);
            work.SetActive(true);
        }

        private void UpdatePerson(IncidentPerson onsitePerson)
        {
            work.SetActive(false);
            person.SetActive(true);

            photoProxy.Init(onsitePerson.personDetails);

            // With no weapon icon the weapon part is hidden, so a reused tag shows no stale
            // weapon.
            if (onsitePerson.weaponIcon == null)
                weapon.SetActive(false);
            else
            {
                weapon.SetActive(true);
                weaponIcon.sprite = onsitePerson.weaponIcon;
            }
        }

        /// <summary>
        /// Start as no-op lambdas, so removing subscribed handlers with -= still leaves a delegate
        /// to invoke.
        /// </summary>
        public Action<OnsiteItemObject> OnMouseEntered = (OnsiteItemObject itemObject) => { };
        public Action OnMouseLeft = () => { };

        public OnsiteItemObject GetItem()
        {
            return Element;
        }

        /// <summary>
        /// Passes this tag's item so the handler knows which item's lines to draw.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnMouseEntered != null)
                OnMouseEntered.Invoke(Element);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnMouseLeft != null)
                OnMouseLeft.Invoke();
        }
    }
}
