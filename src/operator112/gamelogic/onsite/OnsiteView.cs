/*
 * Maps the mouse position over this UI rect onto the onsite camera's view so the camera can select
 * the point under it, and hides the camera's tooltip when the pointer is not over UI.
 */
using com.drarezo.operator112.managers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class OnsiteView : MonoBehaviour
    {
        private float onsiteWidth;
        private float onsiteHeight;

        private Rect onsiteViewRect;
        private Rect screenRect;

        private void Start()
        {
            // An orthographic camera sees 2 × orthographicSize world units vertically, and that
            // times aspect horizontally.
            onsiteHeight = 2.0f * CameraManager.instance.OnsiteCamera.Cam.orthographicSize;
            onsiteWidth = onsiteHeight * CameraManager.instance.OnsiteCamera.Cam.aspect;
            onsiteViewRect = GetComponent<RectTransform>().rect;
            // The rect's on-screen size is its layout size times the transform's world scale.
            screenRect = new Rect(transform.position.x, transform.position.y, onsiteViewRect.width * transform.lossyScale.x, onsiteViewRect.height * transform.lossyScale.y);
        }

        private void Update()
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                // Only x is refreshed each frame, so the rect may slide horizontally but not
                // vertically.
                screenRect.x = transform.position.x;
                var mousePosition = Input.mousePosition;
                mousePosition.x = mousePosition.x - screenRect.x;
                mousePosition.y = mousePosition.y - screenRect.y;
                // The pixel offset from the rect origin is scaled into camera units, e.g. 400 px
                // into an 800 px wide rect with a 20 unit view width gives 10.
                var convertedPosition = new Vector3(mousePosition.x * (onsiteWidth / screenRect.width), mousePosition.y * (onsiteHeight / screenRect.height), 0);
                CameraManager.instance.OnsiteCamera.SelectOnsitePoint(convertedPosition);
            }
            else
            {
                CameraManager.instance.OnsiteCamera.HideTooltipOnScrollOut();
            }
        }
    }
}
