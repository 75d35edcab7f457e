/*
 * Copies focus distance, aperture and vignette intensity from plain fields into the
 * post-processing profile on every frame. The profile is cloned in Start so these changes stay on
 * this camera.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

namespace com.drarezo.utilities.visual.cinematic
{
    [RequireComponent(typeof(PostProcessingBehaviour))]
    public class AnimatablePostProcess : MonoBehaviour
    {
        public float FocusDistance;
        public float Aperture;
        public float VingetteIntensity;

        private PostProcessingBehaviour postproc;
        private DepthOfFieldModel.Settings DoFsettings;
        private VignetteModel.Settings VingetteSettings;

        // Start is called before the first frame update
        void Start()
        {
            postproc = GetComponent<PostProcessingBehaviour>();
            // Edits go to a copy, leaving the shared profile asset untouched.
            postproc.profile = Object.Instantiate(postproc.profile);
            DoFsettings = postproc.profile.depthOfField.settings;
            VingetteSettings = postproc.profile.vignette.settings;
        }

        // Update is called once per frame
        void Update()
        {
            DoFsettings.focusDistance = FocusDistance;
            DoFsettings.aperture = Aperture;
            // The settings are a struct copy, so they must be assigned back to the model to take
            // effect.
            postproc.profile.depthOfField.settings = DoFsettings;
            VingetteSettings.intensity = VingetteIntensity;
            postproc.profile.vignette.settings = VingetteSettings;
        }
    }
}
