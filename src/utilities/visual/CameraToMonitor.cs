/*
 * Fits a set of monitor objects and a starting virtual camera to the current screen's aspect
 * ratio. The operator screen's scale is used as the reference, and the result is reapplied each
 * time the component is enabled.
 */
using System.Linq;


using Cinemachine;
using UnityEngine;

namespace com.drarezo.utilities.visual {
    public class CameraToMonitor : MonoBehaviour
    {
        [SerializeField] private GameObject operatorScreen;
    
        [SerializeField] private GameObject[] monitors;
    
        [SerializeField] private CinemachineVirtualCamera startShot;

        private Vector3[] originalSize;


        private void Awake() {
            // Keeping the initial scales means repeated UpdateAspect calls rescale from the
            // originals instead of compounding; monitors must not be reordered after this.
            originalSize = monitors.Select(m => m.transform.localScale).ToArray();
        }

        private void OnEnable() {
            // Awake has already run by the time the component is first enabled, so originalSize
            // exists here.
            UpdateAspect();
        }

        public void UpdateAspect() {
            if (operatorScreen != null) {
                Vector3 screenScale = operatorScreen.transform.localScale;

                // Assuming screenScale.x is the width of the screen
                float originalWidth = screenScale.x;

                float screenAspect = ((float) Screen.height / (float) Screen.width);
                // For a width of 16 on a 1920×1080 display, the aspect is 0.5625 and the new
                // height is 9.
                float newHeight = originalWidth * screenAspect;

                float originalHeight = screenScale.y;


                for (var i = 0; i < monitors.Length; i++)
                {
                    GameObject monitor = monitors[i];
                    Vector3 monitorScale = originalSize[i];
                    monitor.transform.localScale = new Vector3(monitorScale.x, monitorScale.y,
                        monitorScale.z * newHeight / originalHeight);
                }
                
                // This places the camera at the distance where its vertical field of view spans
                // exactly newHeight: a height of 9 at 60° gives 9 / (2·tan 30°) ≈ 7.79, so z ≈
                // −7.79.
                startShot.transform.localPosition = new Vector3(
                    0.0f, 
                    0.0f, 
                    -newHeight / (2 * Mathf.Tan((0.5f * startShot.m_Lens.FieldOfView) * Mathf.Deg2Rad))
                );
            } else {
                Debug.LogError("operatorScreen is null", gameObject);
            }
        }
    }
}
