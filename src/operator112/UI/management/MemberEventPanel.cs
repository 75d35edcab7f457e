/*
 * Fills one list row for a team member event: the member's photo and full name, a localized
 * description and an icon. The description key and the icon path are both built from the event
 * type's enum name, for example the prefix "text.descriptions.member_" followed by that name.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.UI.common;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class MemberEventPanel : ListElement<TeamMemberEvent>
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI eventDesc;
        [SerializeField] private Image icon;

        [SerializeField] private PersonImageProxy photo;

        protected override void UpdateElementData(TeamMemberEvent element)
        {
            this.photo.Init(element.member.appearance);
            this.nameText.text = element.member.appearance.fullName;
            string eventType = element.type.ToString();
            this.eventDesc.text = LEManager.Get(string.Format("text.descriptions.member_{0}", eventType));
            // A missing translation is only logged as an error; the row is still displayed with
            // whatever text the lookup returned.
            if (string.IsNullOrEmpty(eventDesc.text))
            {
                Debug.LogError("MemberEventPanel missing localization key=" + string.Format("text.descriptions.member_{0}", eventType));
            }
            this.icon.sprite = Resources.Load<Sprite>(string.Format("Graphics/Icons/member_{0}", eventType));
            // When no sprite exists at that Resources path, the icon object is deactivated rather
            // than showing an empty image.
            if (this.icon.sprite == null) this.icon.gameObject.SetActive(false);
        }
    }

}
