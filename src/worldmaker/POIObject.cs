/*
 * Clickable map marker for a point of interest. It listens to POI-layer visibility to switch
 * between a full-colour and a greyed look. It also listens to right-clicks from its highlighter to
 * send the selected units to its position. MarkFull and UnMarkFull swap between the normal and the
 * full sprite while remembering the colour in force before. Subscriptions made in Awake are undone
 * in OnDestroy, which subclasses override and call through base.
 */
using com.drarezo.operator112.gamelogic.facilities.UI;
using com.drarezo.operator112.gamelogic.scenarios;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.units;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.worldmaker
{
    public class POIObject : MonoBehaviour
    {
        private PoiType poiType;
        private Sprite spriteFull;
        private Sprite spriteNormal;

        [SerializeField]
        private SpriteRenderer spriteRenderer;
        [SerializeField]
        private POIHighlighter poiHighlighter;
        public BoxCollider boxColider;
        [SerializeField]
        private SellFacilityButton sellFacilityButton;
        public OsmPOI poi;
        public ScenarioEvent scenarioEvent;

        protected Color activeColor = new Color(1f, 1f, 1f, 1f);
        protected Color inActiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        /// <summary>
        /// Colour restored by UnMarkFull; HandleLayerChange and MarkFull keep it current.
        /// </summary>
        private Color colorBeforFull = new Color(1f, 1f, 1f, 1f);

        public SellFacilityButton SellFacilityButton
        {
            get
            {
                return sellFacilityButton;
            }
        }   

        void Awake()
        {
            ViewData.LayerVisibilityChanged += HandleLayerChange;
            poiHighlighter.RightClick += SendUnitsToPOI;
        }

        /// <summary>
        /// Stores the type. Only when poi is an OsmPOI does it link both ways, so the data object
        /// can reach this marker; other IObjectOnMap values are ignored.
        /// </summary>
        public void SetPoiType(PoiType poiType, IObjectOnMap poi = null)
        {
            this.poiType = poiType;

            var osmPoi = poi as OsmPOI;
            if (osmPoi != null)
            {
                this.poi = osmPoi;
                osmPoi.poiObject = this;
            }
        }

        /// <summary>
        /// Returns true only when an OsmPOI is linked and the type is one of the three station
        /// types.
        /// </summary>
        public bool IsStation()
        {
            if(poi != null) //If poiType is hospital, police or fire station
            {
                var osm = poi as OsmPOI;
                if (osm != null) 
                {
                    if(poiType == PoiType.HOSPITAL || poiType == PoiType.POLICE_STATION || poiType == PoiType.FIRE_STATION)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public PoiType GetPoiType()
        {
            return poiType;
        }

        public virtual void OnDestroy()
        {
            ViewData.LayerVisibilityChanged -= HandleLayerChange;
            poiHighlighter.RightClick -= SendUnitsToPOI;
        }

        public void SetSprite(Sprite sprite)
        {
            spriteNormal = sprite;
            spriteRenderer.sprite = sprite;
            // Reapplies the current POI layer state, so the new sprite gets the matching colour
            // and highlighter setting.
            HandleLayerChange(MapLayer.POIS, ViewData.layerVisibility[MapLayer.POIS]);
        }

        public void SetSpriteFull(Sprite sprite)
        {
            spriteFull = sprite;
        }

        public virtual void HandleLayerChange(MapLayer layer, bool isEnabled)
        {
            if (layer == MapLayer.POIS)
            {
                // Enabled layer gives full colour with the highlighter off; a hidden layer gives
                // grey with the highlighter on. colorBeforFull follows, so UnMarkFull returns to
                // the current state.
                if (isEnabled)
                {
                    poiHighlighter.disabled = true;
                    spriteRenderer.color = activeColor;
                    colorBeforFull = activeColor;
                }
                else
                {
                    poiHighlighter.disabled = false;
                    spriteRenderer.color = inActiveColor;
                    colorBeforFull = inActiveColor;
                }
            }
        }

        public void DestroySellButton()
        {
            if (sellFacilityButton == null) return;

            Destroy(sellFacilityButton.gameObject);
        }

        /// <summary>
        /// Right-click handler: each selected unit that is not marked DontDisturb gets a
        /// GoToPOITask towards this marker's position.
        /// </summary>
        private void SendUnitsToPOI()
        {
            foreach (var selectedUnit in MonoBehaviourSingleton<GameManager>.instance.selectedUnits)
            {
                if (selectedUnit.DontDisturb) continue;

                if (selectedUnit.atOnsite == null)
                {
                    // With Shift held the task is appended to the unit's queue. Without Shift all
                    // its tasks are aborted first, so the POI becomes its only task.
                    if (InputManager.GetKey(KeyCode.LeftShift) || InputManager.GetKey(KeyCode.RightShift))
                    {
                        selectedUnit.TryEnqueueTask(new GoToPOITask(selectedUnit, poiType, false, transform.position));
                    }
                    else
                    {

                        selectedUnit.GetTaskExecuter().AbortAllTasks();
                        selectedUnit.TryEnqueueTask(new GoToPOITask(selectedUnit, poiType, false, transform.position));
                    }
                    
                    continue;
                }

                //Unit is at a other scene. Is it still unavoidable?

                if (!selectedUnit.atOnsite.CanInterruptScene(selectedUnit.Squad)) //not(can) because we we want to run some code if not
                {
                    selectedUnit.TellOnRadioUnable();
                    continue;
                }

                //Now we know its interruptable

                selectedUnit.GetTaskExecuter().AbortAllTasks();

                // The task is enqueued only in the callback given to SquadLeave, once the squad
                // has left the scene; transform.position is read at that moment.
                selectedUnit.atOnsite.SquadLeave(selectedUnit.Squad, () =>
                {
                    selectedUnit.TryEnqueueTask(new GoToPOITask(selectedUnit, poiType, false, transform.position));
                });
            }
        }

        /// <summary>
        /// Switches to the full sprite and turns off the highlighter's collider, and saves the
        /// current colour first. With changeActiveColor the marker is then shown in full colour.
        /// </summary>
        public void MarkFull(bool changeActiveColor = true)
        {
            poiHighlighter.boxColider.enabled = false;
            spriteRenderer.sprite = spriteFull;
            colorBeforFull = spriteRenderer.color;
            if (changeActiveColor)
            {
                spriteRenderer.color = activeColor;
            }
        }

        /// <summary>
        /// Reverses MarkFull: restores the normal sprite, the collider and the saved colour.
        /// Without an earlier MarkFull it reapplies the colour last stored by HandleLayerChange.
        /// </summary>
        public void UnMarkFull()
        {
            poiHighlighter.boxColider.enabled = true;
            spriteRenderer.sprite = spriteNormal;
            spriteRenderer.color = colorBeforFull;
        }
    }
}
