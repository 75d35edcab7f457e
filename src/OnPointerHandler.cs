/*
 * Forwards the EventSystem's pointer enter and exit callbacks to two assignable Action fields; a
 * field left null makes that event do nothing.
 */
#region

using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

#endregion

public class OnPointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Action onPointerEnter;
    public Action onPointerExit;
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (onPointerEnter != null)
        {
            onPointerEnter();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (onPointerExit != null)
        {
            onPointerExit();
        }
    }
}
