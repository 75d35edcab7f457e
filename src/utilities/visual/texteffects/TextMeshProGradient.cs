/*
 * Toggles a vertex gradient on a button's TextMeshPro label. GradientOn forces white and enables
 * the gradient, and GradientOff restores the colour captured in Awake. A click turns an unlit
 * label on; when it is already on, only a toggle button turns itself off and hands the gradient to
 * connectedGradient. With startsOn, GradientOn also runs on GameManager's DutyStarted, which
 * OnDestroy unsubscribes.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.ingame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.utilities.visual.texteffects
{
    public class TextMeshProGradient:MonoBehaviour
    {
        public bool startsOn;
        public bool isToggle;
        public TextMeshProGradient connectedGradient;

        public TimeButtonHighlightGroup highlightGroup;

        private TextMeshProUGUI textMesh;

        private Color presetColor;

        void Awake()
        {
            textMesh = GetComponentInChildren<TextMeshProUGUI>();
            // Captured before any gradient is applied, since GradientOn overwrites color with
            // white.
            presetColor = textMesh.color;

            GetComponent<Button>().onClick.AddListener(GradientOnOff);

            if (startsOn)
            {
                // GameManager.instance must already exist when Awake runs.
                GameManager.instance.DutyStarted += GradientOn;
            }
        }

        void GradientOnOff()
        {
            if (!textMesh.enableVertexGradient)
            {
                GradientOn();
            }
            else if (isToggle)
            {
                GradientOff();
                // isToggle is always true at this point, so toggle buttons need connectedGradient
                // assigned.
                if(isToggle == true)
                {
                    connectedGradient.GradientOn();
                }
            }
        }

        void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.DutyStarted -= GradientOn;
            }
        }

        public void GradientOff()
        {
            textMesh.color = presetColor;
            textMesh.enableVertexGradient = false;
        }

        public void GradientOn()
        {
            textMesh.color = Color.white;
            textMesh.enableVertexGradient = true;
        }
    }
}
