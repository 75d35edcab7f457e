/*
 * Moves the camera either back to the position it had at Awake or to a point on the line between a
 * far and a close Earth shot. CenterOnEarth interpolates along that line, and Reset returns to the
 * stored start.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    [RequireComponent(typeof(Camera))]
    public class MainMenuBigscreenCamera : MonoBehaviour
    {
        public Transform EarthCameraShotFar;
        public Transform EarthCameraShotClose;
        public Camera Camera;

        private Vector3 startingPoistion;

        private void Awake()
        {
            this.Camera = GetComponent<Camera>();
            startingPoistion = this.Camera.transform.position;
        }

        public void CenterOnEarth(float zoom)
        {
            // A zoom of 0 gives the far shot, 1 the close shot and 0.5 the midpoint; Vector3.Lerp
            // clamps values outside 0..1.
            SetShot(Vector3.Lerp(EarthCameraShotFar.position, EarthCameraShotClose.position, zoom));
        }

        public void Reset()
        {
            SetShot(this.startingPoistion);
        }

        void SetShot(Vector3 position)
        {
            this.Camera.transform.position = position;
        }
    }
}
