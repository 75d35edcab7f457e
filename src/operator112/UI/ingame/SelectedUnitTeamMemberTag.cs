using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    /// <summary>
    /// List entry for one crew member in the selected-unit panel. Active, injured and dead members
    /// all use this same entry.
    /// </summary>
    public class SelectedUnitTeamMemberTag : ListElement<TeamMember>
    {

        [SerializeField]
        private GameObject gearObject;

        [SerializeField]
        private Image gearIcon;

        [SerializeField]
        private Image injuryIcon;

        [SerializeField]
        private Image deadIcon;

        [SerializeField]
        private PersonImageProxy personImageProxy;

        [SerializeField]
        private TooltipTrigger personTooltipTrigger;

        [SerializeField]
        private TooltipTrigger gearTooltipTrigger;
    }
}
