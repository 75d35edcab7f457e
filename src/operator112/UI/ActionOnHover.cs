/*
 * Turns Unity pointer enter and exit events into calls of two abstract hooks, so subclasses supply
 * only the hover-start and hover-end behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112.UI
{
    public abstract class ActionOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnterAction();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnExitAction();
        }

        protected abstract void OnEnterAction();

        protected abstract void OnExitAction();
    }
}
