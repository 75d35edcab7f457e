/*
 * Swaps each image's sprite between default and hover sprites, either on hover or, in the other
 * mode, on enable and disable.
 */
using com.drarezo.operator112.managers;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI
{
    public class SwapImageSpriteOnHover : ActionOnHover
    {
        /// <summary>
        /// In this mode hover events are ignored: enabling shows the hover sprite and disabling
        /// restores the default.
        /// </summary>
        [SerializeField] private bool swapImageOnEnableDisable;

        [SerializeField] public ImageSwapSet[] imageSwapsSet;

  
        void OnEnable()
        {
            if (swapImageOnEnableDisable)
            {
                ChangeSpriteTo(false);
            }
        }

        void OnDisable()
        {
            if (swapImageOnEnableDisable)
            {
                ChangeSpriteTo(true);
            }
        }

        protected override void OnEnterAction()
        {
            if (swapImageOnEnableDisable)
            {
                return;
            }

            ChangeSpriteTo(false);
        }

        protected override void OnExitAction()
        {
            if (swapImageOnEnableDisable)
            {
                return;
            }
            ChangeSpriteTo(true);
        }

        /// <summary>
        /// Inverted flag: false selects each set's onHoverSprite, true its defaultSprite.
        /// </summary>
        void ChangeSpriteTo(bool defaultSprite)
        {
            foreach (ImageSwapSet imageSwap in imageSwapsSet)
            {
                imageSwap.Image.sprite = !defaultSprite ? imageSwap.onHoverSprite : imageSwap.defaultSprite;
            }
        }
    }
}
