/*
 * Shows one incident suspect on the onsite map and keeps its sprite in step with the suspect's
 * data. SetSuspectObject must run first, since every other method reads suspect or suspectObject.
 * It also subscribes DamageBlink to the object's DamageTaken event, which OnDisable removes again.
 * The sprite switches between a tinted civilian look, a zombie look and a black dead look, and a
 * killed zombie is switched off after a gameplay-time delay.
 */
using System.Collections;
using TMPro;
using com.drarezo.operator112.gamelogic.content;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.gamelogic.teammembers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using UnityEngine;


namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TooltipTrigger))]
    public class OnsiteSuspect : OnsiteUnit
    {
        public Sprite zombieSprite;
        public Sprite civilSprite;
        public GameObject cuffs;
        public SuspectObject suspectObject;
        public IncidentSuspect suspect;
        public SpriteRenderer spriteRenderer;
        private Coroutine takeDamageCoroutine;
        /// <summary>
        /// Tint of a living suspect; its alpha of 1 also ends any fade left over from a stopped
        /// blink.
        /// </summary>
        public static readonly Color SUSPECT_COLOR = new Color(0.0f, 192.0f / 255.0f, 250.0f / 255.0f, 1.0f);

        public void SetSuspectObject(SuspectObject suspectObject)
        {
            this.suspectObject = suspectObject;
            suspect = suspectObject.suspect;
            suspectObject.DamageTaken += DamageBlink;
            CuffsSetActive(false);
            // ResetColor runs before the zombie check so that a zombie's look is applied last, and
            // a second binding drops the cuffs, tint and sprite of the previous suspect.
            ResetColor();
            if (suspectObject.suspect.zombie) SetZombie();
            // Cancels any blink or pending RemoveFromOnsite from an earlier binding, so it cannot
            // fade or switch off the newly bound suspect.
            StopAllCoroutines();
        }

        public void ResetColor()
        {
            spriteRenderer.color = SUSPECT_COLOR;
            spriteRenderer.sprite = civilSprite;
        }

        public void SetZombie()
        {
            spriteRenderer.color = Color.white;
            spriteRenderer.sprite = zombieSprite;
        }

        public void KillZombie()
        {
            spriteRenderer.color = Color.black;
            spriteRenderer.sprite = civilSprite;
            // Unity cannot start a coroutine on an inactive GameObject, so an already hidden
            // zombie only gets the black sprite.
            if (gameObject.activeSelf)
                StartCoroutine(RemoveFromOnsite());
        }

        /// <summary>
        /// The dead zombie stays visible for the horde fight scene's destroy delay, counted in
        /// gameplay time, before it is switched off.
        /// </summary>
        public IEnumerator RemoveFromOnsite()
        {
            yield return Utils.WaitByGameplayTime(Config.instance.devConfig.eventConfig.hordeEventConfig.defaultHorde.fightScene.destroyDelayGTS);
            gameObject.SetActive(false);
        }

        public void CuffsSetActive(bool active)
        {
            cuffs.SetActive(active);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            if (suspectObject != null)
            {
                suspectObject.DamageTaken -= DamageBlink;
            }
        }

        public override void CustomUpdate()
        {
            base.CustomUpdate();

            // Zombies are skipped so that a killed zombie stays visible until RemoveFromOnsite
            // hides it, whatever isActive says.
            if (suspect.isActive != gameObject.activeSelf && !suspect.zombie)
                gameObject.SetActive(suspect.isActive);
        }

        private void DamageBlink()
        {
            // A hit that leaves hp at or below zero gets no blink, and a zombie already marked
            // Injured does not blink either; any living non-zombie does.
            if (suspect.hp <= 0) return;
            if(!suspect.zombie || !suspectObject.Injured)
            {
                // A new hit restarts the blink. The running one is stopped and alpha is set back
                // to 1, because Blink fades from the current alpha and would otherwise start half
                // faded.
                if (takeDamageCoroutine != null)
                {
                    StopCoroutine(takeDamageCoroutine);
                    spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
                    takeDamageCoroutine = null;
                }
                takeDamageCoroutine = StartCoroutine(OnsiteTeamMember.Blink(spriteRenderer));
            }
        }

        public override TooltipTrigger DisplayInfo()
        {
            TooltipTrigger tooltipTrigger = GetComponent<TooltipTrigger>();
            // A tooltip that is already open is returned as it is, not rebuilt.
            if (tooltipTrigger.displayed) return tooltipTrigger;
            // The key joins the scene's key part and the suspect id, with "suspect" when the id is
            // null.
            string incidentType = string.Format("{0}.{1}", suspectObject.onsiteScene.GetLocKeyPart(), suspect.id ?? "suspect");
            string localizedString = LocalizationEditor.LEManager.Get(incidentType);

            // The weapon icon is looked up once and then cached on the suspect.
            if (suspect.weaponIcon == null && !string.IsNullOrEmpty(suspect.weapon))
            {
                suspect.weaponIcon = GameContent.instance.GetEquipmentTypeById(suspect.weapon).Icon;
            }

            tooltipTrigger.SetTooltip(suspect.personDetails.FullName,
                new TooltipText(localizedString, "#0feabb", 16, TextAlignmentOptions.Center),
                suspect.personDetails.Photo,
                suspect.personDetails.Hat.sprite,
                suspect.personDetails.MaskSprite,
                suspect.weaponIcon,
                null,
                GetStatus(),
                suspectObject.GetBlockerName()
            );
            tooltipTrigger.ShowTooltip();
            return tooltipTrigger;
        }
        
        /// <summary>
        /// Checks run in priority order: a zombie shows as infected even while fighting, and a
        /// fighting citizen shows Fighting.
        /// </summary>
        public string GetStatus()
        {
            if(suspect.zombie)
                return LocalizationEditor.LEManager.Get("text.descriptions.infectedType");
            if (suspect.onsiteItemType == OnsiteItemType.SUSPECT_FIGHTING)
                return LocalizationEditor.LEManager.Get("text.descriptions.Fighting");
            if (suspect.isCitizen)
                return LocalizationEditor.LEManager.Get("text.descriptions.CitizenStatus");
            return LocalizationEditor.LEManager.Get("text.descriptions.Suspect");
        }
    }
}
