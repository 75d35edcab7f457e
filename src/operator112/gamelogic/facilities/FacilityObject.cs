/*
 * Base for placeable facilities. It holds the sprite, selection outline, range collider and range
 * image, and lets subclasses set the price, type, search efficiency and the kind of saved instance
 * they create. Activate and Deactivate switch the sprite between full colour and half grey.
 */
using System;
using com.drarezo.operator112.gamelogic.facilities.UI;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.utils.cursors;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities
{
    public abstract class FacilityObject : MonoBehaviour, IBuyable, ICursor
    {
        private readonly Color activeColor = new Color(1f, 1f, 1f, 1f);
        private readonly Color inActiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] protected SpriteRenderer selectOutline;
        public FacilityObjHighlighter facilityObjHighlighter;
        public FacilityInstance instance;
        [SerializeField] private FacilityLabelTemplate template;
        [SerializeField] private SphereCollider sphereCollider;
        [SerializeField] private GameObject radiusImage;

        public Guid Id { get; private set; }

        public abstract int Price { get; }

        public abstract FacilitiesManager.FacilitiesObjectType GetFacilitiesType();

        /// <summary>
        /// Zero unless a subclass overrides it, as Drone does from config.
        /// </summary>
        public virtual float GetSearchEfficiency()
        {
            return 0f;
        }

        public void SetId(Guid id)
        {
            Id = id;
        }

        public virtual void OnSold()
        {
        }

        public void Activate()
        {
            spriteRenderer.color = activeColor;
        }

        public virtual void Init(FacilityInstance instance)
        {
        }


        /// <summary>
        /// Sizes the trigger collider and the range image from the label template's range; a range
        /// of zero or less leaves both unchanged.
        /// </summary>
        public void SetScale()
        {
            if (template.range <= 0)
            {
                return;
            }

            sphereCollider.radius = template.range;
            // 800/50 is 16, so the scale is range × 0.8. Example: range 20 gives a scale of 16.
            float scale = template.range / (800f / 50f) * 12.8f;
            radiusImage.transform.localScale = new Vector3(scale, scale, scale);
        }

        public void Deactivate()
        {
            spriteRenderer.color = inActiveColor;
        }

        /// <summary>
        /// Subclasses with extra saved data override this; Drone returns a factory that makes a
        /// DroneInstance.
        /// </summary>
        public virtual Func<FacilitiesManager.FacilitiesObjectType, Vector3, Guid, FacilityInstance> GetObjectConstructor()
        {
            return (z, x, c) => new FacilityInstance(z, x, c);
        }
    }
}
