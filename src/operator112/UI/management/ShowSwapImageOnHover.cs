/*
 * Shows a swap overlay over its object while the pointer hovers: a dimmed full-size background
 * with a centered swap icon. The first allowed enter builds the overlay objects in code and keeps
 * them in element. Later enters only reactivate the overlay, and exits deactivate it. All hover
 * handling is skipped while SetDisable(true) is in effect, and the overlay is not shown while
 * BlockingForReason reports blocking.
 */
using System;
using com.drarezo.operator112.UI.common;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.drarezo.operator112.UI.management
{
    public class ShowSwapImageOnHover : ActionOnHover
    {
        [SerializeField]
        private BlockingForReason BlockingForReason;
        private GameObject element;
        
        /// <summary>
        /// Black at alpha 140 of 255, dimming the object under the icon.
        /// </summary>
        private Color backgroundColor = new Color32(0, 0, 0, 140);
        private string swapIconPath = "Graphics/Icons/swapIcon";
        private bool isDisable;
        
        public void SetDisable(bool isDisable)
        {
            this.isDisable = isDisable;
        }

        public void SetBlocking(bool blocking, EButtonInteractableReson reason)
        {
            BlockingForReason.SetBlocking(blocking, reason);
        }
        
        protected override void OnEnterAction()
        {
            // While disabled, neither enter nor exit acts, so an overlay already visible when
            // SetDisable(true) is called stays up until it is re-enabled and exited.
            if (isDisable)
            {
                return;
            }
            bool on = true;
            // Without a BlockingForReason reference the overlay is always allowed.
            if (BlockingForReason != null)
            {
                on = !BlockingForReason.Blocking;
            }
            if (on)
            {
                if (element == null)
                {
                    element = new GameObject {name = "SwapImage"};
                    element.transform.SetParent(gameObject.transform, false);
                    // Anchors 0 to 1 with a zero size delta stretch the background over the whole
                    // parent.
                    AddRectTransform(element, new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 0));
                    AddImage(element, backgroundColor);  

                    GameObject swapIcon = new GameObject {name = "SwapIcon"};
                    swapIcon.transform.SetParent(element.transform, false);
                    RectTransform rectTransform = element.GetComponent<RectTransform>();
                    // A size delta of minus half the background's size on each axis makes the
                    // stretched icon half the background's width and height, centered by the
                    // default pivot.
                    AddRectTransform(swapIcon, new Vector2(0, 0), new Vector2(1, 1), 
                        new Vector2(-rectTransform.rect.size.x / 2, -rectTransform.rect.size.y / 2));
                    AddImage(swapIcon, null, Resources.Load<Sprite>(swapIconPath)); 
                }
                else
                {
                    element.SetActive(true);
                }
            }

        }

        protected override void OnExitAction()
        {
            if (isDisable)
            {
                return;
            }
            if (element != null)
            {
                element.SetActive(false);
            }
        }

        private void AddImage(GameObject gameObject, Color? color = null, Sprite sprite = null)
        {
            var currentImage = gameObject.AddComponent<UnityEngine.UI.Image>();
            // Keeps the overlay images from catching pointer raycasts meant for the object beneath
            // them.
            currentImage.raycastTarget = false;
            if (color != null)
            {
                currentImage.color = (Color)color;
            }
            currentImage.sprite = sprite;
        }
        private void AddRectTransform(GameObject gameObject, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta)
        {
            var selectionRectTransform = gameObject.AddComponent<RectTransform>();
            selectionRectTransform.anchorMin = anchorMin;
            selectionRectTransform.anchorMax = anchorMax;
            selectionRectTransform.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Hides the overlay from outside; like a normal exit, it does nothing while disabled.
        /// </summary>
        public void HideImage()
        {
            OnExitAction();
        }
    }
}
