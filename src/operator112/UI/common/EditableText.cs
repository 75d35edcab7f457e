/*
 * Makes a label editable on click. Pressing enables and focuses its InputField, hovering shows the
 * edit icon by setting its alpha to 1, and leaving hides it again with alpha 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.common
{
    public class EditableText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public Text EditIcon;
        public InputField ActivationObject;

        public void OnPointerDown(PointerEventData eventData)
        {
            ActivationObject.interactable = true;
            ActivationObject.ActivateInputField();
            
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            EditIcon.color = new Color(1, 1, 1, 1);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            EditIcon.color = new Color(1, 1, 1, 0);
        }
    }
}
