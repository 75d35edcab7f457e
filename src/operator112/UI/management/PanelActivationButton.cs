/*
 * Highlights a menu button when its InfoType is the one reported by
 * ManagementController.InfoToggled, and restores the regular look for any other type. Matching
 * both the icon material and the text gradient keeps the two in step.
 */
using com.drarezo.operator112.gamelogic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    public class PanelActivationButton : MonoBehaviour
    {
        public Image icon;
        public Material RegularMaterial;
        public Material HighlightMaterial;
        public InfoType InfoType;
        public TextMeshProUGUI text;
        public TMP_ColorGradient RegularGradient;
        public TMP_ColorGradient HighlightGradient;

        private void Awake()
        {
            // The handler is on a static event, so it is removed in OnDestroy to avoid calls into
            // a destroyed button.
            ManagementController.InfoToggled += UpdateView;
        }

        private void OnDestroy()
        {
            ManagementController.InfoToggled -= UpdateView;
        }

        /// <summary>
        /// Each button compares against its own InfoType, so one toggle marks the matching button
        /// and unmarks all the others listening.
        /// </summary>
        private void UpdateView(InfoType infoType)
        {
            if (infoType == InfoType)
            {
                Mark();
            }
            else
            {
                Unmark();
            }
        }

        public void Mark()
        {
            icon.material = HighlightMaterial;
            text.colorGradientPreset = HighlightGradient;
        }

        public void Unmark()
        {
            icon.material = RegularMaterial;
            text.colorGradientPreset = RegularGradient;
        }
    }
}
