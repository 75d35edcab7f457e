/*
 * Shows a tooltip for a dead person at an incident scene. SetDeadObject must run first, since
 * DisplayInfo reads both the dead object and its IncidentDead data.
 */
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using LocalizationEditor;
using TMPro;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.people;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TooltipTrigger))]
    public class OnsiteDead : OnsiteUnit
    {
        DeadObject deadObject;
        IncidentDead dead;

        public override void CustomUpdate()
        {
        }

        public override TooltipTrigger DisplayInfo()
        {
            TooltipTrigger tooltip = GetComponent<TooltipTrigger>();

            // The tooltip is filled and shown only while it is not already displayed; otherwise
            // the current one is returned unchanged.
            if (!tooltip.displayed)
            {
                // The text key is the scene's key part plus the person's id, or "dead" when there
                // is no id; a scene part X with no id gives X.dead.
                string key = string.Format(
                    "{0}.{1}",
                    deadObject.onsiteScene.GetLocKeyPart(),
                    dead.id ?? "dead");

                string text = LEManager.Get(string.Format(key));

                // The weapon icon is looked up once from the weapon id and stored on the dead
                // person, so later tooltips reuse it.
                if (dead.weaponIcon == null && !string.IsNullOrEmpty(dead.weapon))
                {
                    dead.weaponIcon = GameContent.instance.GetEquipmentTypeById(dead.weapon).Icon;
                }

                tooltip.SetTooltip(
                    dead.personDetails.FullName,
                    new TooltipText(text, "#0feabb", 16),
                    dead.personDetails.Photo,
                    dead.personDetails.Hat.sprite,
                    dead.personDetails.MaskSprite,
                    dead.weaponIcon,
                    null,
                    LEManager.Get("text.descriptions.Dead"),
                    deadObject.GetBlockerName());
                tooltip.ShowTooltip();
            }

            return tooltip;
        }

        public void SetDeadObject(DeadObject deadObject)
        {
            this.deadObject = deadObject;
            dead = deadObject.dead;
        }
    }
}
