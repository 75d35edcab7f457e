using UnityEngine;

namespace com.drarezo.utilities.visual.cinematic
{
    /// <summary>
    /// Keeps this camera's field of view equal to another camera's every frame.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class MatchZoom : MonoBehaviour
    {
        public Camera CameraToMatchZoom;

        private Camera ThisCamera;

        // Start is called before the first frame update
        void Start()
        {
            ThisCamera = GetComponent<Camera>();
        }

        // Update is called once per frame
        void Update()
        {
            // CameraToMatchZoom must be assigned; it is read every frame without a check.
            ThisCamera.fieldOfView = CameraToMatchZoom.fieldOfView;
        }
    }
}
