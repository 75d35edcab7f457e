/*
 * Shows one team member on the onsite map, bound through SetTeamMemberObject to a
 * TeamMemberObject. That object's StatusChanged event feeds the tooltip status, and its
 * DamageTaken event starts a fading blink. Rebinding or destroying the view first removes those
 * handlers. DisplayInfo fills the tooltip but leaves showing it to the caller. The static Blink
 * coroutine is shared with OnsiteSuspect.
 */
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using com.drarezo.operator112.UI.management;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TooltipTrigger))]
    public class OnsiteTeamMember : OnsiteUnit
    {
        private TeamMemberObject teamMemberObject;
        private TeamMember member;

        [SerializeField]
        private SpriteRenderer spriteRenderer;
        private Coroutine takeDamageCoroutine;

        public void SetTeamMemberObject(TeamMemberObject teamMemberObject)
        {
            // Removes the handlers of the previous binding so events from an old object no longer
            // reach this view.
            UnbindTeamMemberObject();
            this.teamMemberObject = teamMemberObject;
            member = teamMemberObject.member;
            this.teamMemberObject.StatusChanged += tooltipTrigger.SetStatus;
            this.teamMemberObject.DamageTaken += DamageBlink;
            ResetColor();
        }

        private void UnbindTeamMemberObject()
        {
            if (teamMemberObject == null)
                return;
            teamMemberObject.StatusChanged -= tooltipTrigger.SetStatus;
            teamMemberObject.DamageTaken -= DamageBlink;
        }

        private new void OnDestroy()
        {
            // The engine calls only this OnDestroy, so the base one that hides the tooltip is
            // called here.
            base.OnDestroy();
            // Stops the bound object's events from reaching a destroyed component.
            UnbindTeamMemberObject();
        }

        public void ResetColor()
        {
            // Only alpha is restored; the RGB is left as it is.
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
        }

        public override void CustomUpdate()
        {
            base.CustomUpdate();
        }

        public override TooltipTrigger DisplayInfo()
        {
            TooltipTrigger tooltipTrigger = GetComponent<TooltipTrigger>();

            // Dogs and defuse robots count as pets: they get no gear icon, and the last two
            // skill-list flags are off for them.
            bool isPet = member is Dog || member is DefuseRobot;

            List<Skill> skills = TeamMemberSkillTooltip.CreateSkillsList(member, OnsiteLogic.GetWorkReduction, false,
                !isPet, !isPet);
            Sprite gearTooltip = null;
            if (member.equippedGear != null && member.equippedGear.GearType != null && !isPet) 
                gearTooltip = member.equippedGear.GearType.Icon;
            tooltipTrigger.SetTooltip(
                member.appearance.FullName,
                new TooltipText(),
                member.appearance.Photo,
                member.appearance.Hat.sprite,
                member.appearance.MaskSprite,
                gearTooltip,
                skills,
                member.GetRankSprite()
            );
            return tooltipTrigger;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            // A blink cut short when the object is deactivated would leave the sprite faded, so
            // alpha goes back to 1.
            ResetColor();
        }

        private void OnTransformChildrenChanged()
        {
            // this != null uses Unity's overloaded null, which is true once the component has been
            // destroyed.
            if(this != null && taskExecuter != null && taskExecuter.CurrentTask is TakeToVehicleTask)
            {
                // Fewer than two children is taken to mean the carried suspect is no longer
                // attached. Near the end of the task this is expected, so the tasks are kept.
                if(this.transform.childCount < 2)
                {
                    if (!(taskExecuter.CurrentTask as TakeToVehicleTask).AlmostEndTask)
                    {
                        Debug.Log("AbortAllTasks becaus TakeToVehicleTask and not have suspect");
                        taskExecuter.AbortAllTasks();
                    }
                }
            }
        }

        private void DamageBlink()
        {
            // StartCoroutine cannot run on an inactive object, so hits taken while hidden are
            // ignored.
            if (!isActiveAndEnabled)
                return;
            // Restarts rather than stacks: the running blink is stopped and alpha is set back to 1
            // so the new one fades from fully opaque.
            if (takeDamageCoroutine != null)
            {
                StopCoroutine(takeDamageCoroutine);
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
                takeDamageCoroutine = null;
            }
            takeDamageCoroutine = StartCoroutine(Blink(spriteRenderer));
        }

        /// <summary>
        /// Fades alpha down by 0.4 per frame and back up, three times, keeping the RGB the sprite
        /// had at the start. From alpha 1 that is 0.6, 0.2, 0, then 0.4, 0.8, 1, plus one idle
        /// frame: about 7 frames per blink and 21 in all. Speed is counted in frames, not time, and
        /// the sprite ends opaque.
        /// </summary>
        public static IEnumerator Blink(SpriteRenderer spriteRenderer)
        {
            const int MAX_BLINKS = 3;
            const float BLINK_SPEED = 0.4f;
            Color startColor = spriteRenderer.color;
            int blinkCounter = 0;
            while (blinkCounter < MAX_BLINKS)
            {
                while(spriteRenderer.color.a > 0)
                {
                    spriteRenderer.color = new Color(startColor.r, startColor.g, startColor.b, Mathf.Max(0.0f, spriteRenderer.color.a - BLINK_SPEED));
                    yield return null;
                }
                while(spriteRenderer.color.a < 1)
                {
                    spriteRenderer.color = new Color(startColor.r, startColor.g, startColor.b, Mathf.Min(1.0f, spriteRenderer.color.a + BLINK_SPEED));
                    yield return null;
                }
                blinkCounter++;
                yield return null;
            }
        }
    }
}
