/*
 * Shows one career stage as a button with an emblem, two texts, a selection highlight and a lock.
 * SetLocked greys everything with a semi-transparent grey and shows the unlock instructions and
 * lock icon. While the button is locked, Selected and UnSelected do nothing, so the highlight
 * stays as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.drarezo.operator112.gamelogic;
using UnityEngine.Events;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    /// <summary>
    /// A concrete, serializable subclass, so an event carrying a CareerStage can be set up in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class CareerStageClickedEvent : UnityEvent<LevelData.CareerStage> { }

    public class CareerStageLabel : MonoBehaviour
    {
        [SerializeField]
        public Button button;
        [SerializeField]
        private Image imageSelected;
        [SerializeField]
        private Image emblem;
        [SerializeField]
        public LevelData.CareerStage careerStage;
        [SerializeField]
        private TextMeshProUGUI text1;
        [SerializeField]
        private TextMeshProUGUI text2;
        [SerializeField]
        private TextMeshProUGUI textUnlockInstructions;
        [SerializeField]
        private Image lockImage;

        /// <summary>
        /// Shared by every label: each channel, alpha included, is 0.6, so locked parts look grey
        /// and partly see-through.
        /// </summary>
        private static Color lockedColor = new Color(0.6f, 0.6f, 0.6f, 0.6f);
        public void UnSelected()
        {
            // Only changes the highlight while the button is unlocked.
            if (button.interactable)
            {
                imageSelected.enabled = false;
            }
        }

        public void Selected()
        {
            if (button.interactable)
            {
                imageSelected.enabled = true;
            }
        }

        public void SetLocked(bool isLocked)
        {
            // The lock state decides interactivity first, so later Selected and UnSelected calls
            // know whether they may act.
            button.interactable = !isLocked;
            imageSelected.color = !isLocked ? Color.white : lockedColor;
            emblem.color = !isLocked ? Color.white : lockedColor;

            button.targetGraphic.color = !isLocked ? Color.white : lockedColor;
            text1.color = !isLocked ? Color.white : lockedColor;
            text2.color = !isLocked ? Color.white : lockedColor;

            textUnlockInstructions.gameObject.SetActive(isLocked);
            lockImage.gameObject.SetActive(isLocked);
        }
    }
}
