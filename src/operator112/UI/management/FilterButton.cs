/*
 * A button that, when clicked, asks the management controller singleton to filter shops by the
 * object type set on this component.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.drarezo.operator112.UI.management
{
    [RequireComponent(typeof(Button))]
    public class FilterButton : MonoBehaviour
    {
        public ManagementObject.ObjectType filterMode;

        protected void Start()
        {
            // Start registers the click; a subclass can override Trigger to change the action
            // without registering it again.
            ButtonAssignment.Assign(GetComponent<Button>(), Trigger, ClickType.NORMAL);
        }

        protected virtual void Trigger()
        {
            MonoBehaviourSingleton<ManagementController>.instance.FilterShops(filterMode);
        }
    }
}
