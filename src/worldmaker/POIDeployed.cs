using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.units;
using com.drarezo.operator112.updates;
using com.drarezo.worldmaker.data;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace com.drarezo.worldmaker
{
    /// <summary>
    /// Map marker for a unit deploying as a station. After Set it counts down TOTAL_TIME of game
    /// time through UpdateSystem and shows progress as a percentage. It then hides its label, runs
    /// the end callback, plays a fade-out and has the unit report on the radio. DestroyStation
    /// later removes the unit, its GameManager entry and the object.
    /// </summary>
    public class POIDeployed : POIObject, IUpdatable
    {
        public const float TOTAL_TIME = 20f;


        private float deployTime;
        private Action actionOnEnd;
        private bool deployed = false;

        [SerializeField]
        private TextMeshPro tmp;
        [SerializeField]
        private SpriteRenderer tmpSprite;
        [SerializeField]
        private Animator anim;

        private Unit unit;

        public void Set(Action actionOnEnd, PoiType type, Unit unit)
        {
            // Registers for CustomUpdate calls and resets the countdown and the deployed flag
            // before the sprite and type are set.
            UpdateSystem.AddUpdateable(this);
            deployTime = POIDeployed.TOTAL_TIME;
            deployed = false;
            this.unit = unit;

            tmpSprite.sprite = GetSprite(type);
            tmpSprite.color = activeColor;

            this.actionOnEnd = actionOnEnd;
            SetPoiType(type);
        }

        public override void OnDestroy()
        {
            
            base.OnDestroy();
            // Once deployed, CustomUpdate has already unregistered, so only an unfinished
            // countdown needs removing here.
            if (!deployed)
            {
                UpdateSystem.RemoveUpdateable(this);
            }
        }

        public void CustomUpdate()
        {
                        
            if (deployTime > 0 && !deployed)
            {
                deployTime -= TimeController.GameTimeDelta;
                // Progress is shown in whole percent capped at 99: with 5 s of 20 left it reads
                // 75%. The label is hidden at the end, so 100% never appears.
                tmp.text = Mathf.RoundToInt(Mathf.Clamp((TOTAL_TIME - deployTime) / TOTAL_TIME * 100, 0, 99)) + "%";
            }
            else
            {
                
                // Reached once deployTime is no longer positive; unregistering and setting
                // deployed make this branch run a single time.
                tmpSprite.enabled = false;
                tmp.enabled = false;
                actionOnEnd();
                UpdateSystem.RemoveUpdateable(this);
                deployed = true;

                //Play fade out
                anim.SetBool("isDone", true);
                unit.TellOnRadioDeployEnd();
                
            }
        }

        public UpdateCategory GetUpdateCategory()
        {
            return UpdateCategory.MAP_UNITS;
        }

        public Sprite GetSprite(PoiType poiType)
        {
            var spriteAsset = AreaPOI.PoiTypeToStationBackground(poiType);

            var sprite = Resources.Load<Sprite>("Graphics/Icons/POIs/"+spriteAsset);

            if(sprite != null)
            {
                return sprite;
            }

            // Falls back to the sprite already shown when no icon is found for the type.
            return tmpSprite.sprite;
        }

        public override void HandleLayerChange(MapLayer layer, bool isEnabled)
        {
            if (layer == MapLayer.POIS)
            {
                // Passes true whatever isEnabled is, so a deploying station keeps its active look
                // while the POI layer is hidden.
                base.HandleLayerChange(layer, true);
            }
        }

        public void DestroyStation()
        {
            unit.SetDeadStateAndRemove();

            List<DeployedUnitInfo> deployedUnits = MonoBehaviourSingleton<GameManager>.instance.deployedUnits;
            // Iterates backwards, so RemoveAt does not shift entries that are still to be checked.
            for (int i = deployedUnits.Count-1; i >= 0; i--)
            {
                if (deployedUnits[i].obj == this)
                {
                    deployedUnits.RemoveAt(i);
                }
            }

            Destroy(this.gameObject);
        }
    }
}
