/*
 * Gives an Image its own instance of a blur material, picked by the graphics quality setting and
 * swapped again whenever display settings change. Each frame one float shader property is pushed
 * to that instance so that it can be animated.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizationEditor;
using com.drarezo.utilities;
using com.drarezo.operator112.util;


namespace com.drarezo.utilities.visual
{
    [RequireComponent(typeof(Image))]
    public class Blur : MonoBehaviour
    {

        [SerializeField] private Material lowQualityBlurMaterial;
        [SerializeField] private Material highQualityBlurMaterial;

        public string AnimatableProperty;
        public float AnimatableAmount;

        private int AnimatablePropertyHash;

        private Image image;
        private Material localMaterial;

        private void Start() {
            image = GetComponent<Image>();
            // This copy only serves as the current material until ChangeMaterial, which destroys
            // it and installs the quality-specific one.
            localMaterial = Instantiate(image.material);
            image.material = localMaterial;
            ChangeMaterial();


            // The name is hashed once here so that Update can set the property without a string
            // lookup on every frame.
            AnimatablePropertyHash = Shader.PropertyToID(AnimatableProperty);

            // The handler is removed in OnDestroy so that the static event does not keep calling a
            // destroyed component.
            com.drarezo.operator112.utils.DisplaySettings.SettingsChanged += ChangeMaterial;

        }

        private void Update() {
            // This goes through the field rather than a cached reference, so it still reaches the
            // new instance after a settings change has swapped the material.
            localMaterial.SetFloat(AnimatablePropertyHash, AnimatableAmount);
        }

        private void OnDestroy() {
            com.drarezo.operator112.utils.DisplaySettings.SettingsChanged -= ChangeMaterial;
        }

        private void ChangeMaterial() {
            // Quality level 2 and above uses the high-quality blur. The copy it replaces is freed.
            Destroy(localMaterial);
            localMaterial = Instantiate(Singleton<Config>.instance.playerConfig.options.graphics.qualityLevel >= 2 ? highQualityBlurMaterial : lowQualityBlurMaterial);
            image.material = localMaterial;
        }
    }
}
