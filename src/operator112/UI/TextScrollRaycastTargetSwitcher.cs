/*
 * Makes the text a raycast target only when it overflows its parent, so scrolling receives input
 * only when there is more to show.
 */
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    public class TextScrollRaycastTargetSwitcher : MonoBehaviour
    {
        private TextMeshProUGUI text;

        private RectTransform textParent;

        private void Awake()
        {
            text = GetComponent<TextMeshProUGUI>();
            textParent = transform.parent.GetComponent<RectTransform>();
        }
        void OnEnable()
        {
            // Forces the mesh rebuild so textBounds reflects the current text before the heights
            // are compared.
            text.ForceMeshUpdate();
            text.raycastTarget = text.textBounds.size.y > textParent.sizeDelta.y;
        }
    }
}
