/*
 * Hover highlight for a side panel button: entering the pointer sets the animator's Highlighted
 * flag and shows the background image, and leaving clears both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.ingame
{
    public class SidePanelButtonHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private Image highlightedBackground;

        public void OnPointerEnter(PointerEventData eventData)
        {
            animator.SetBool("Highlighted", true);
            highlightedBackground.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            animator.SetBool("Highlighted", false);
            highlightedBackground.enabled = false;
        }
    }
}
