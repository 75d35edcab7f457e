/*
 * Draws one piece of onsite work as a marker with an icon, a coloured border and a progress bar
 * driven by a sprite mask. Initialize links it to an OnsiteItemObject and must run before
 * UpdateProgress. UpdateProgress takes the current remaining work or fire size, refills the bar
 * and deletes the marker into the scene's pool when the work reaches zero. DisplayInfo fills the
 * tooltip with a localized name, a blocker and one progress line. DespawnFromOnSite, also reached
 * through ClearState, breaks the links with the item so the marker can be pooled under the name
 * from GetNameForPool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.util;

namespace com.drarezo.operator112.gamelogic.onsite
{
    [RequireComponent(typeof(TooltipTrigger))]
    public class OnsiteWork : MonoBehaviour, IOnsiteViewObject, IHasOnsitePrefab
    {
        /// <summary>
        /// Rich text with no decimals and a superscript 2, e.g. 42.6 gives
        /// "43m&lt;sup&gt;2&lt;/sup&gt;".
        /// </summary>
        public const string FIRE_SIZE_FORMAT = "{0:0}m<sup>2</sup>";
        public const string WORK_FORMAT = "{0:0}%";

        public const int BASE_SPRITE_ORDER = 1000;

        [SerializeField]
        private SpriteRenderer workIconRenderer;
        [SerializeField]
        private SpriteRenderer borderRenderer;
        [SerializeField]
        private SpriteRenderer progressBarRenderer;
        [SerializeField]
        private SpriteRenderer progressBarBackground;
        [SerializeField]
        private SpriteMask progressBar;

        [SerializeField]
        private UnitColors unitColors;
        
        /// <summary>
        /// Work item this marker stands for; null before Initialize and after ClearOnsiteItem.
        /// </summary>
        OnsiteItemObject onsiteItemObject = null;

        /// <summary>
        /// Baseline for non-fire progress: the largest remaining work seen so far.
        /// </summary>
        public float startingWork;
        /// <summary>
        /// Fill fraction 0..1 written to the progress mask.
        /// </summary>
        private float workProgress = 0;

        /// <summary>
        /// Fire size as a fraction of maxTooltipFireLabel, used only by the tooltip.
        /// </summary>
        private float fireWorkProgress = 0;

        /// <summary>
        /// Fire sizes at which the bar and the tooltip read full.
        /// </summary>
        private float maxFireLabel = 0;
        private float maxTooltipFireLabel = 0;

        private Sprite tooltipIcon;
        
        /// <summary>
        /// Set by Initialize and cleared by DespawnFromOnSite. It guards deletion in UpdateProgress
        /// and makes a second despawn do nothing.
        /// </summary>
        [HideInInspector] public bool initialized = false;

        private TooltipTrigger tooltipTrigger = null;

        private bool isFire = false;

        public GameObject GO {
            get { return gameObject; }
        }

        public void Initialize(WorkType workType, float startingWork, OnsiteItemObject onsiteItemObject, Vector3 localPosition)
        {
            if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
            {
                Debug.Log(string.Format("Starting work of type {0}", workType.ToString()));
            }
            // The dictionary indexer throws if the work type has no icon entry.
            workIconRenderer.sprite = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.onsiteWorkIconDatabase.iconsDictionary[workType];


            // The tooltip sprite may use the work's own icon when the item has a work.
            tooltipIcon = MonoBehaviourSingleton<ScriptableObjectLibrary>.instance.onsiteWorkIconDatabase.GetWorkTooltipSprite(workType, onsiteItemObject.work != null ? onsiteItemObject.work.icon : null);
            SetColor(workType);
            this.onsiteItemObject = onsiteItemObject;

            this.startingWork = startingWork;
            maxFireLabel = Config.instance.devConfig.fireParameters.maxFireSizeLabel;
            maxTooltipFireLabel = Config.instance.devConfig.fireParameters.maxFireTooltipLabel;

            if (tooltipTrigger == null)
            {
                tooltipTrigger = GetComponent<TooltipTrigger>();
            }

            initialized = true;
            isFire = workType == WorkType.FIRE;
            // Fire starts at its share of the bar, e.g. 30 with a max label of 50 gives 0.6; other
            // work starts empty.
            workProgress = isFire ? Mathf.Clamp(startingWork, 0, maxFireLabel) / maxFireLabel : 0;
            progressBar.alphaCutoff = 0;

            // The sort offset rises with x in steps of 0.01 and with z in steps of 0.1, e.g. x
            // 1.23 and z 4.5 give 123 + 45 = 168.
            SetSpritesOrder((Mathf.FloorToInt(localPosition.x * 100)) + (Mathf.FloorToInt(localPosition.z * 10)));
        }

        public void UpdateProgress(float currentWork)
        {
            if (isFire)
            {
                // The fire bar follows the current fire size itself, clamped to the max label.
                workProgress = Mathf.Clamp(currentWork, 0, maxFireLabel) / maxFireLabel;

                fireWorkProgress = Mathf.Clamp(currentWork, 0, maxTooltipFireLabel) / maxTooltipFireLabel;
            }
            else
            {
                // Raising the baseline when the work grows keeps the fraction inside 0..1.
                if (currentWork > startingWork) startingWork = currentWork;

                if (onsiteItemObject != null && onsiteItemObject.Barque)
                {
                    // Barque items show their durability ratio instead of the work done.
                    workProgress = onsiteItemObject.HpBarque / onsiteItemObject.HpBarqueMax;
                }
                else
                {
                    // E.g. a baseline of 80 with 20 left gives (80 - 20) / 80 = 0.75.
                    workProgress = Mathf.Clamp(startingWork - currentWork, 0, startingWork) / startingWork;
                }
            }
            progressBar.alphaCutoff = workProgress; 

            // Finished work removes the marker only once it is initialized, and never for Barque
            // or SEARCH items.
            if(onsiteItemObject == null || !onsiteItemObject.Barque){
                if (currentWork <= 0 && initialized)
                {
                    if(onsiteItemObject.OnsiteType != OnsiteItemType.SEARCH)
                    {
                        Delete("Current work, smaller than zero");
                    }
                }
            }
        }

        /// <summary>
        /// Removes the marker from the scene's work list and sends it to the scene pool; nothing
        /// happens when the item has no scene.
        /// </summary>
        public void Delete(string reason)
        {
            if (onsiteItemObject.onsiteScene != null)
            {
                // Unity's overloaded null is true for a destroyed component.
                if (this != null)
                {
                    onsiteItemObject.onsiteScene.RemoveOnsiteWork(this);
                    onsiteItemObject.onsiteScene.SendToOnsitePoolForever(this, true);
                }
                else
                {
                    Debug.LogErrorFormat("You try to delete on site work, but it is null already :  {0}", reason);
                }
            }
        }

        /// <summary>
        /// Border, icon and bar share one colour by service group. A work type without a case
        /// throws, so every new type needs one here.
        /// </summary>
        private void SetColor(WorkType workType)
        {
            var color = new Color();
            switch (workType)
            {
                case WorkType.FIRE:
                case WorkType.TECH:
                    color = UnitColors.GetColor(unitColors, ManagementObject.ObjectType.FIRE);
                    break;
                case WorkType.POLICE:
                case WorkType.HANDCUFF:
                case WorkType.TICKET:
                case WorkType.REPRIMAND:
                    color = UnitColors.GetColor(unitColors, ManagementObject.ObjectType.POLICE);
                    break;
                case WorkType.MEDICAL:
                case WorkType.DEAD:
                case WorkType.DYING:
                case WorkType.FIRST_AID:
                case WorkType.FIRST_AID_UNSTABLE:
                    color = UnitColors.GetColor(unitColors, ManagementObject.ObjectType.MEDICAL);
                    break;
                case WorkType.SEARCH:
                case WorkType.ONSITE_SEARCH:
                    color = UnitColors.GetWorkColor(unitColors);
                    break;
                case WorkType.BOMB:
                    color = UnitColors.GetColor(unitColors, ManagementObject.ObjectType.POLICE);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("workType", workType, null);
            }

            borderRenderer.color = color;
            workIconRenderer.color = color;
            progressBarRenderer.color = color;
        }

        /// <summary>
        /// Layers from back to front are background, bar, border and icon, each SPRITE_ORDER_STEP
        /// apart. The mask's front and back orders both equal the border's.
        /// </summary>
        private void SetSpritesOrder(int posModifier)
        {
            progressBarBackground.sortingOrder = BASE_SPRITE_ORDER + posModifier;
            progressBarRenderer.sortingOrder = BASE_SPRITE_ORDER + OnsiteScene.SPRITE_ORDER_STEP + posModifier;
            borderRenderer.sortingOrder = BASE_SPRITE_ORDER + OnsiteScene.SPRITE_ORDER_STEP * 2 + posModifier;
            workIconRenderer.sortingOrder = BASE_SPRITE_ORDER + OnsiteScene.SPRITE_ORDER_STEP * 3 + posModifier;
            progressBar.frontSortingOrder = BASE_SPRITE_ORDER + OnsiteScene.SPRITE_ORDER_STEP * 2 + posModifier;
            progressBar.backSortingOrder = BASE_SPRITE_ORDER + OnsiteScene.SPRITE_ORDER_STEP * 2 + posModifier;
        }

        public TooltipTrigger DisplayInfo()
        {
            if (onsiteItemObject == null) return tooltipTrigger;
            // FIRE_UNPUT items keep their previous name text and get an empty blocker line.
            if (onsiteItemObject != null && onsiteItemObject.work.onsiteItemType != OnsiteItemType.FIRE_UNPUT)
            {
                // Scenes with a generated id share the "scene" key part.
                string typeId = onsiteItemObject.onsiteScene.IncidentScene.isIdGenerated ? "scene" : onsiteItemObject.onsiteScene.IncidentScene.id;
                if (onsiteItemObject.onsiteScene.sceneMarker.IncidentInstance != null)
                {
                    
                    // Key order is incident type id, scene key part, work id, e.g.
                    // incident.<type>.scene.<work>.
                    tooltipTrigger.nameText = LocalizationEditor.LEManager.Get(
                        string.Format("incident.{0}.{2}.{1}",
                            onsiteItemObject.onsiteScene.sceneMarker.IncidentInstance.Type.id,
                            onsiteItemObject.work.id, typeId));
                }
                else
                {
                    tooltipTrigger.nameText = LocalizationEditor.LEManager.Get("text.descriptions.EMPTY");
                }
                tooltipTrigger.blockedBy = onsiteItemObject.GetBlockerName();
            }
            else
            {
                tooltipTrigger.blockedBy = string.Empty;
            }

            List<Skill> skills = new List<Skill>();
            if (isFire)
            {
                // Turns back into the clamped fire size, e.g. 42 with a tooltip max of 100 stays
                // 42.
                float fireField = fireWorkProgress * maxTooltipFireLabel;
                skills.Add(new Skill(LocalizationEditor.LEManager.Get("text.descriptions.ProgressFireSize"), fireField, maxTooltipFireLabel, false, FIRE_SIZE_FORMAT));
            }
            else if (onsiteItemObject.HpBarqueMax > 0)
            {
                // A positive HpBarqueMax selects a durability line, shown in percent of
                // workProgress.
                float harmProgress = workProgress * 100;
                skills.Add(new Skill(LocalizationEditor.LEManager.Get("text.descriptions.Durability"), harmProgress, 100, false, WORK_FORMAT));
            }
            else
            {
                float progress = workProgress * 100;
                skills.Add(new Skill(LocalizationEditor.LEManager.Get("text.descriptions.ProgressSucceed"), progress, 100, false, WORK_FORMAT));
            }

            tooltipTrigger.icon = tooltipIcon;
            tooltipTrigger.skills = skills;
            tooltipTrigger.status = "hide";

            return tooltipTrigger;
        }

        public void CheckAndDeleteIfNeed()
        {
            // Deletes the marker once the item's GameObject is destroyed, using Unity's overloaded
            // null.
            if (this != null && onsiteItemObject != null && onsiteItemObject.GO == null)
            {
                Delete("CheckAndDelete");
            }
        }

        public void DespawnFromOnSite()
        {
            if (!initialized) return;
            if (onsiteItemObject != null)
            {
                ClearOnsiteItem();
            }
            else
            {
                Debug.LogError("onsiteItemObject is null shoud not be null");
            }
            initialized = false;
        }

        /// <summary>
        /// Unlinks both ways: removes the workers from the item, tells it the marker's GameObject
        /// is gone, and clears the item's and work's references to this marker before resetting the
        /// bar. Initialize fetches the tooltip again.
        /// </summary>
        public void ClearOnsiteItem()
        {
            onsiteItemObject.RemoveAllWorkingMember();
            onsiteItemObject.GameObjectDespawned(gameObject);
            onsiteItemObject.onsiteItem.onsiteWork = null;
            onsiteItemObject.work.onsiteWork = null;
            onsiteItemObject = null;
            tooltipTrigger = null;
            workProgress = 0;
            progressBar.alphaCutoff = 0;
        }

        public void ClearState()
        {
            DespawnFromOnSite();
        }

        public string GetNameForPool()
        {
            // The pool name is the text before the first '-', e.g. "FireWork-3" gives "FireWork";
            // a name without '-' is used whole.
            return gameObject.name.Split('-')[0];
        }
    }
}
