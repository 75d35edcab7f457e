/*
 * Makes a group of filter buttons behave like radio buttons, sharing one static registry of live
 * instances kept by Awake and OnDestroy. When triggered, a button whose filter mode is NONE lights
 * the selection dot on every registered button, while any other mode lights only its own dot. In
 * both cases the in-game units list is then filtered by that mode.
 */
using System.Collections.Generic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.management;
using UnityEngine;

namespace com.drarezo.operator112.UI.ingame
{
    public class SquadPriorityFilterButton : FilterButton
    {
        [SerializeField] private GameObject SelectionDot;

        /// <summary>
        /// Static, so it spans every instance in every loaded scene; entries leave it only through
        /// OnDestroy.
        /// </summary>
        private static List<SquadPriorityFilterButton> listSquadPriorityFilterButton = new List<SquadPriorityFilterButton> ();

        void Awake()
        {
            listSquadPriorityFilterButton.Add (this);
        }

        void OnDestroy()
        {
            listSquadPriorityFilterButton.Remove (this);
        }

        protected override void Trigger()
        {
            if (filterMode == gamelogic.ManagementObject.ObjectType.NONE)
            {
                for (int i = 0; i < listSquadPriorityFilterButton.Count; i++)
                {
                    // Unity's overloaded null test also skips entries whose objects were already
                    // destroyed.
                    if (listSquadPriorityFilterButton [i] != null)
                    {
                        listSquadPriorityFilterButton [i].SelectionDot.gameObject.SetActive (true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < listSquadPriorityFilterButton.Count; i++)
                {
                    // Every other button is dimmed, and the check below lights this one in the
                    // same pass.
                    if (listSquadPriorityFilterButton [i] != null && listSquadPriorityFilterButton [i] != this)
                    {
                        listSquadPriorityFilterButton [i].SelectionDot.gameObject.SetActive (false);
                    }

                    if (listSquadPriorityFilterButton [i] != null && listSquadPriorityFilterButton [i] == this)
                    {
                        listSquadPriorityFilterButton [i].SelectionDot.gameObject.SetActive (true);
                    }
                }
            }

            // Filter receives only the mode; the other two arguments are null.
            MonoBehaviourSingleton<GameManager>.instance.InGameUI.unitsList.Filter (filterMode, null, null);
        }
    }
}
