/*
 * Runs an injured person at an incident scene. Once the scene marker is initialized, each update
 * mirrors the person's active flag onto the GameObject and drains hit points by the bleed rate,
 * less the best treatment from working team members. At zero hit points, Die marks the item
 * inactive and counts the death on the incident scene. It then either records a death in transport
 * or turns the body into a dead item, which may make a horde-fight scene ignorable.
 * SetInjuredObject and SetOnsite must be called before updates take effect, and the first also
 * hooks up a damage blink.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using com.drarezo.operator112.gamelogic.teammembers;
using TMPro;
using LocalizationEditor;
using System.Collections.Generic;
using com.drarezo.utilities;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.util;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.gamelogic.content;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TooltipTrigger))]
    public class OnsiteInjured : OnsiteUnit
    {
        InjuredObject injuredObject = null;
        IncidentInjured injured = null;

        [SerializeField]
        private SpriteRenderer spriteRenderer;

        private OnsiteScene onsite; 

        /// <summary>
        /// Does nothing until SetOnsite has supplied a scene and that scene's marker is
        /// initialized.
        /// </summary>
        public override void CustomUpdate()
        {
            base.CustomUpdate();
            if (this.onsite != null)
            {
                if (onsite.sceneMarker.Initialized)
                {
                    if (injured.isActive != gameObject.activeSelf)
                    {
                        gameObject.SetActive(injured.isActive);
                    }
                    if (!injured.isActive)
                    {
                        return;
                    }
                    if (injured.hp <= 0f)
                    {
                        Die();
                    }
                    else
                    {
                        // Only the largest reduction among working members counts, not their sum.
                        float max = 0f;
                        if (this.injuredObject != null && this.injuredObject.onsiteItem != null && this.injuredObject.onsiteItem.workingMembers != null)
                        {
                            List<TeamMemberObject> workingMembers = this.injuredObject.onsiteItem.workingMembers;
                            foreach (var teamMemberObject in workingMembers)
                            {
                                float workReduction = OnsiteLogic.GetWorkReduction(teamMemberObject.member, OnsiteItemType.DYING);
                                max = Mathf.Max(max, workReduction);
                            }
                        }

                        // Example: hpchange -2, best reduction 0.5 and a game delta of 0.1 remove
                        // (2 - 0.5) * 0.1 = 0.15 hp. The sign of hpchange is ignored, a reduction
                        // at or above its size stops the loss, and hp is never raised here.
                        injured.hp -= Mathf.Max(0, Mathf.Abs(injured.hpchange) - max) * TimeController.GameTimeDelta;
                    }
                }
            }
        }

        public void Die()
        {
            // The item is marked inactive before anything else, even when the early return below
            // follows.
            injuredObject.onsiteItem.isActive = false;
            IsPresidentDead();

            if (injuredObject.onsiteScene.IncidentScene == null)
            {
                Debug.LogErrorFormat("Injured {0} died after scene has ended, this should not happen",
                    injuredObject.onsiteItem.id);
                return;
            }

            injuredObject.onsiteScene.IncidentScene.DiedOnsite();

            // A death in transport only increments the transport counter; the body is not added to
            // the scene.
            if (injuredObject.IsBeingTransported())
            {
                onsite.IncidentScene.injuredDeathsDuringTransport++;
                Debug.LogError("INJURED DIED DURING TRANSPORT");
            }
            else
            {
                if (injured.onsiteItemType == OnsiteItemType.INJURED_UNSTABLE &&
                    injuredObject.onsiteItem.onsiteWork != null)
                {
                    injuredObject.onsiteItem.onsiteWork.Delete("died");
                }


                onsite.AddDead(injuredObject);
                onsite.UpdateOnsiteItems();
                
                //if it is not robot
                if (injured.teamMember == null || !(injured.teamMember is DefuseRobot))
                {
                    onsite.IncidentScene.injuredDeathsAtOnsite++;
                    onsite.IncidentScene.AddAarFormat("aar_injured_die_onsite", injured.personDetails.FullName);
                }

                //end scena autommatically after killed all
                if (onsite != null && onsite.sceneMarker != null && onsite.sceneMarker.IncidentInstance != null && onsite.sceneMarker.IncidentInstance.Type != null)
                {
                    // The scene becomes ignorable only when every remaining item is null, dead or
                    // a suspect and the marker's hordeFightSceneFromUnit flag is set; ignorable is
                    // set and the button refreshed only once.
                    bool makeIgnore = true;
                    foreach (var item in onsite.onsiteItems)
                    {
                        if (item == null || item is DeadObject || item is SuspectObject)
                        {
                        }
                        else
                        {
                            //not dead or suspect
                            makeIgnore = false;
                        }
                    }

                    if (makeIgnore && onsite.sceneMarker.hordeFightSceneFromUnit)
                    {
                        if(!onsite.IncidentScene.ignorable)
                        {
                            Debug.Log("making ignroable scene");
                            onsite.IncidentScene.ignorable = true;
                            GameManager.instance.incidentInfo.UpdateIgnorableButtonIfNeed(onsite.sceneMarker);
                        }
                        
                    }
                }
            }
            // Runs for every death with a team member attached, including robots and deaths in
            // transport.
            if (injured.teamMember != null)
            {
                LevelDataHelper.TeamMemberDied(injured.teamMember, injured.squad, onsite);
            }

        }
        /// <summary>
        /// Raises the static FinalChaseEvent flag when this person's id matches the configured
        /// president id; a null id never matches.
        /// </summary>
        private void IsPresidentDead()
        {
            if(injuredObject.injured.id != null && injuredObject.injured.id.Equals(Singleton<Config>.instance.devConfig.eventConfig.finalChaseEventConfig.presidentId))
            {
                FinalChaseEvent.isPresidentDead = true;
            }
        }

        /// <summary>
        /// Also subscribes DamageBlink to the person's TakeDamage event and stores this component
        /// on the injured object as a back-reference.
        /// </summary>
        public void SetInjuredObject(InjuredObject injuredObject)
        {
            this.injuredObject = injuredObject;
            injured = injuredObject.injured;
            injured.TakeDamage += DamageBlink;
            injuredObject.onsiteInjured = this;
        }

        public void SetOnsite(OnsiteScene onsite)
        {
            this.onsite = onsite;
        }

        public override TooltipTrigger DisplayInfo()
        {
            TooltipTrigger tooltip = GetComponent<TooltipTrigger>();

            // Builds the tooltip the same way as for the dead, with "injured" as the fallback key
            // part and the weapon icon cached on first use.
            if (!tooltip.displayed)
            {
                string key = string.Format(
                    "{0}.{1}",
                    injuredObject.onsiteScene.GetLocKeyPart(),
                    injured.id ?? "injured");

                string text = LEManager.Get(string.Format(key));

                if (injured.weaponIcon == null && !string.IsNullOrEmpty(injured.weapon))
                {
                    injured.weaponIcon = GameContent.instance.GetEquipmentTypeById(injured.weapon).Icon;
                }

                tooltip.SetTooltip(
                    injured.personDetails.FullName,
                    new TooltipText(text, "#0feabb", 16),
                    injured.personDetails.Photo,
                    injured.personDetails.Hat.sprite,
                    injured.personDetails.MaskSprite,
                    injured.weaponIcon,
                    null,
                    LEManager.Get("text.descriptions.Injured"),
                    injuredObject.GetBlockerName());
                tooltip.ShowTooltip();
            }

            return tooltip;
        }

        /// <summary>
        /// Holds the running blink so that a new hit can stop it; only one blink runs at a time.
        /// </summary>
        Coroutine takeDamageCoroutine = null;
        public void DamageBlink()
        {
            if (takeDamageCoroutine != null)
            {
                StopCoroutine(takeDamageCoroutine);
                // Resets alpha to 1 so the restart begins from an opaque sprite, whatever point
                // the stopped blink had reached.
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
                takeDamageCoroutine = null;
            }
      
            takeDamageCoroutine = StartCoroutine(OnsiteTeamMember.Blink(spriteRenderer));
        }
    }
}
