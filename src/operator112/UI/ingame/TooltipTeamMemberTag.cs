/*
 * Fills a tooltip tag for one team member. The portrait is set when a PersonImageProxy is
 * assigned. A gear icon appears only for members who can use gear and have some equipped, and the
 * icon is taken from the gear type looked up by id.
 */
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class TooltipTeamMemberTag : ListElement<TeamMember>
    {
        [Header("Elements")]
        public Transform PhotoProxy;
        public GameObject driverIcon;
        public GameObject gearGO;

        [Header("Images")]
        public PersonImageProxy PersonImage;
        public Image gearIcon;

        protected override void UpdateElementData(TeamMember member)
        {
            if (PersonImage != null)
            {
                PersonImage.Init(member.appearance);
            }

            #region gear
            // Members who cannot use gear skip the equipped-gear check entirely.
            if (member.canUseGear == false)
            {
                gearGO.SetActive(false);
                
                // early out
                return;
            }

            // With no gear equipped, gearGO is hidden.
            if (member.equippedGear != null)
            {
                // The equipped item stores only a type id; the icon comes from the shared
                // GameContent gear type.
                var gearType = Singleton<GameContent>.instance.GetGearTypeById(member.equippedGear.ofTypeId);
                
                gearGO.SetActive(true);
                // The icon object is switched on along with its parent, so both are active
                // whenever gear is shown.
                gearIcon.gameObject.SetActive(true);
                gearIcon.sprite = gearType.Icon;
            }
            else
            {
                gearGO.SetActive(false);
            }

            #endregion
        }
    }

}
