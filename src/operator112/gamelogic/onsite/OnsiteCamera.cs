/*
 * Picks the onsite object under a given scene point and drives its tooltip while the incident view
 * is scrolled in. It remembers the last tooltip trigger so it can hide that tooltip when the
 * pointer moves to another object, and refresh it when the pointer stays on the same one.
 * HideTooltipOnScrollOut clears that state when the view scrolls out.
 */
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class OnsiteCamera : CameraBase
    {
        private TooltipTrigger lastTooltipTrigger;

        public void SelectOnsitePoint(Vector3 onsitePosition)
        {
            if (MonoBehaviourSingleton<GameManager>.instance.incidentInfo.scrolledIn)
            {
                // The camera's world height is added as a z offset before the point is transformed
                // from camera-local to world space and turned into a viewport ray.
                var targetPoint = onsitePosition + new Vector3(0, 0, transform.position.y);

                var viewportPosition = transform.TransformPoint(targetPoint);
                var screenPos = Cam.WorldToViewportPoint(viewportPosition);
                Ray ray = Cam.ViewportPointToRay(screenPos);
                Debug.DrawRay(ray.origin, ray.direction * 1000, Color.red);

                TooltipTrigger caughtTooltipTrigger = null;
                RaycastHit hit;
                // The ray is tested against all layers except 23, up to a distance of 30 units.
                int layerMask = ~(1 << 23);
                if (Physics.Raycast(ray, out hit, 30f, layerMask))
                {
                    var onsiteViewObject = hit.transform.gameObject.GetComponent<IOnsiteViewObject>();
                    if (onsiteViewObject != null)
                        caughtTooltipTrigger = onsiteViewObject.DisplayInfo();
                }

                //hide tooltip when mouse goes to direction of other game object before tooltip timeouts (if mouse stands in place the tooltip times out normally)
                if (caughtTooltipTrigger != lastTooltipTrigger && lastTooltipTrigger != null && lastTooltipTrigger.displayed)
                    lastTooltipTrigger.HideToolTip();

                // ShowTooltip runs only when the hit object changes; while the same trigger is hit
                // again, its tooltip is updated instead. A miss sets lastTooltipTrigger to null.
                if (caughtTooltipTrigger != null && caughtTooltipTrigger != lastTooltipTrigger)
                    caughtTooltipTrigger.ShowTooltip();
                else if (caughtTooltipTrigger != null)
                    caughtTooltipTrigger.UpdateTooltip();

                lastTooltipTrigger = caughtTooltipTrigger;
            }
        }

        /// <summary>
        /// If the last tooltip is no longer displayed, the reference is kept, so the next
        /// SelectOnsitePoint still compares against it.
        /// </summary>
        public void HideTooltipOnScrollOut()
        {
            if (lastTooltipTrigger != null && lastTooltipTrigger.displayed)
            {
                lastTooltipTrigger.HideToolTip();
                lastTooltipTrigger = null;
            }
        }
    }
}
