/*
 * Shows every element in the array while hovered and hides them all on exit, using the
 * ActionOnHover enter and exit hooks.
 */
using com.drarezo.operator112.managers;
using UnityEngine;

namespace com.drarezo.operator112.UI
{
    public class SetActiveOnHover : ActionOnHover
    {
        public GameObject[] elements;

        protected override void OnEnterAction()
        {
            foreach (var element in elements)
            {
                element.SetActive(true);
            }
        }

        protected override void OnExitAction()
        {
            foreach (var element in elements)
            {
                element.SetActive(false);
            }
        }
    }
}
