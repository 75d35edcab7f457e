/*
 * Scales this object with the vertical distance between it and the game camera, so its size tracks
 * the camera height instead of staying fixed in the world. Start subscribes to the camera's zoom
 * event. Both OnEnable and Start apply the scale at once and again at the end of the frame through
 * a coroutine kept in cZoom, stopping any pending one first. OnDestroy unsubscribes and stops that
 * coroutine.
 */
using System;
using System.Collections;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.managers;
using UnityEngine;

namespace com.drarezo.utilities.visual
{
    public class ConstantScreenSize : MonoBehaviour
    {
        public float ScaleFactor = 1f;
        [Range(0, 1f)]
        public float ScaleAttenuation = 0.25f;
        /// <summary>
        /// Holds the pending end-of-frame rescale so a second OnEnable or Start replaces it instead
        /// of running two.
        /// </summary>
        private Coroutine cZoom;

        void OnEnable()
        {
            if (CameraManager.instance != null && CameraManager.instance.GameCamera != null)
            {
                ZoomChanged(CameraManager.instance.GameCamera.transform.position.y);
                if (cZoom != null)
                {
                    StopCoroutine(cZoom);
                }
                cZoom = StartCoroutine(OnEnabelWaitFrame());
            }
        }

        void Start()
        {
            CameraManager.instance.GameCamera.OnZoomChanged += ZoomChanged;
            ZoomChanged(CameraManager.instance.GameCamera.transform.position.y);

            if (cZoom != null)
            {
                StopCoroutine(cZoom);
            }
            cZoom = StartCoroutine(OnEnabelWaitFrame());
        }

        private IEnumerator OnEnabelWaitFrame()
        {
            yield return new WaitForEndOfFrame();
            ZoomChanged(CameraManager.instance.GameCamera.transform.position.y);
            cZoom = null;
        }

        public void ZoomChanged(float y)
        {
            // Unity's overloaded null check makes this return early when the event reaches a
            // destroyed component.
            if (this != null && this.gameObject != null)
            {
                var distance = Mathf.Abs(gameObject.transform.position.y - y);
                // Example: distance 100, ScaleAttenuation 0.25 and ScaleFactor 1 give 100^0.75 ≈
                // 31.6. Attenuation 0 makes the scale linear in distance, and attenuation 1 makes
                // it a constant 1/ScaleFactor.
                var smoothDistance = Mathf.Pow(distance, 1 - ScaleAttenuation) / ScaleFactor;
                gameObject.transform.localScale = new Vector3(smoothDistance, smoothDistance, smoothDistance);
            }
        }

        void OnDestroy()
        {
            if (CameraManager.instance != null)
            {
                CameraManager.instance.GameCamera.OnZoomChanged -= ZoomChanged;
            }
            if (cZoom != null)
            {
                StopCoroutine(cZoom);
            }
            cZoom = null;
        }
    }
}
