/*
 * UI panel that shows a camera's render texture and tracks whether the pointer is over it, using
 * the event system's enter and exit callbacks. Cameras read IsMouseOver to decide whether scroll
 * and left clicks belong to this panel. The RawImage and RectTransform are looked up on first
 * access and then cached.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.cameras
{
    /// <summary>
    /// Both components are required on this object, so the lazy lookups below have a component to
    /// find.
    /// </summary>
    [RequireComponent(typeof(RawImage), typeof(RectTransform))]
    public class Viewport : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RawImage rawImage;

        private RectTransform rectTransform;

        public bool IsMouseOver
        {
            get;
            private set;
        }

        public RawImage RawImage
        {
            get
            {
                if (rawImage == null)
                {
                    rawImage = GetComponent<RawImage>();
                }
                return rawImage;
            }
        }

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }
                return rectTransform;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsMouseOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsMouseOver = false;
        }
    }
}
