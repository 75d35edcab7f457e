/*
 * A list row in the on-site UI that shows one team member's photo and gear icon and reports
 * pointer hover to whoever subscribes. The owning list supplies the element through the
 * ListElement base, which calls UpdateElementData; hover listeners receive that same element.
 */
using System;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSiteTeamMemberTag : ListElement<TeamMember>,
    
    IPointerEnterHandler, IPointerExitHandler
    {
        public PersonImageProxy photoProxy;
        public Image gearIcon; 
 
        /// <summary>
        /// The hover callbacks start as empty lambdas, so the null checks below only matter if a
        /// subscriber assigns null outright.
        /// </summary>
        public Action<TeamMember> OnMouseEntered = (itemObject => { });
        public Action OnMouseLeft = () => { };

        /// <summary>
        /// This is filled on first access by the RectTransform property, so the component lookup
        /// runs at most once per instance.
        /// </summary>
        private RectTransform rectTransform;

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }
                return rectTransform;
            }
        }

        /// <summary>
        /// Reads the gear type's icon through equippedGear with no null check, so the member must
        /// already have gear equipped when bound.
        /// </summary>
        protected override void UpdateElementData(TeamMember element)
        {
            photoProxy.Init(element.appearance);
            gearIcon.sprite = element.equippedGear.GearType.Icon;
        }
        public TeamMember GetTeamMember()
        {
            return this.Element;
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (OnMouseEntered != null)
                OnMouseEntered(Element);

        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (OnMouseLeft != null)
                OnMouseLeft();
        }
    }
}
