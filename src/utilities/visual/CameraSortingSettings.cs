/*
 * Applies per-camera transparency sorting, set in the inspector, when the camera starts.
 */
using UnityEngine;

namespace com.drarezo.utilities.visual
{
    [RequireComponent(typeof(Camera))]
    public class CameraSortingSettings : MonoBehaviour
    {
        public TransparencySortMode InstanceTransparencySortMode;
        /// <summary>
        /// Unity only uses this axis, which defaults to world up, when the mode is CustomAxis.
        /// </summary>
        public Vector3 InstanceTransparencySortAxis = new Vector3(0f, 1f, 0f);

        private void Start() {
            Camera cam = GetComponent<Camera>();
            cam.transparencySortMode = InstanceTransparencySortMode;
            cam.transparencySortAxis = InstanceTransparencySortAxis;
        }
    }
}
