/*
 * Switches a group of tab texts, tab images and one optional image between enter colours and exit
 * colours. PointEnter and PointExit are public, and when changeColorOnEnableDisable is set,
 * enabling the component applies the enter colours and disabling it applies the exit colours.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
    public class ChangeColorOnPointerEnterExit : MonoBehaviour
    {
        [SerializeField] private bool changeColorOnEnableDisable;
        [SerializeField] private TextMeshProUGUI[] tabText;
        [SerializeField] private Color colorTabTextEnter;
        [SerializeField] private Color colorTabTextExit;
        [SerializeField] private Image[] tabImage;
        [SerializeField] private  Color colortabImageEnter;
        [SerializeField] private  Color colortabImageExit;

        /// <summary>
        /// Optional single image, skipped when unassigned.
        /// </summary>
        [SerializeField] private Image image;
        [SerializeField] private Color colorImageEnter;
        [SerializeField] private Color colorImageExit;

        void OnEnable()
        {
            if (changeColorOnEnableDisable)
                PointEnter();
        }

        void OnDisable()
        {
            if (changeColorOnEnableDisable)
                PointExit();
        }

        public void PointEnter()
        {
            // tabText and tabImage must be non-null arrays with no null entries, since unlike
            // image they are not null-checked; empty arrays are fine.
            for (int i = 0; i < tabText.Length; i++)
            {
                tabText[i].color = colorTabTextEnter;
            }
            for (int i = 0; i < tabImage.Length; i++)
            {
                tabImage[i].color = colortabImageEnter;
            }
            if (image != null)
                image.color = colorImageEnter;
        }

        public void PointExit()
        {
            for (int i = 0; i < tabText.Length; i++)
            {
                tabText[i].color = colorTabTextExit;
            }
            for (int i = 0; i < tabImage.Length; i++)
            {
                tabImage[i].color = colortabImageExit;
            }
            if (image != null)
                image.color = colorImageExit;
        }
    }
}
