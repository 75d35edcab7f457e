/*
 * Base list element for squad labels that adds a vehicle icon and a fixed set of empty-seat
 * placeholder objects.
 */
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using UnityEngine;

namespace com.drarezo.operator112.UI.management
{
    public abstract class SquadLabelTemplate<E> : ClickableListElement<E>
    {
        public VehicleIcon vehicleIcon;
        public GameObject[] emptySeats;

        /// <summary>
        /// Hides every seat, then shows the first emptySeatCount seats and moves each to the end of
        /// the sibling order, e.g. 2 shows seats 0 and 1 after the other children; a count above
        /// the array length throws IndexOutOfRangeException.
        /// </summary>
        protected void UpdateEmptySeats(int emptySeatCount)
        {
            foreach (var t in emptySeats)
            {
                if (t.activeSelf)
                {
                    t.SetActive(false);
                }
            }

            if (emptySeatCount > 0)
            {
                for (var i = 0; i < emptySeatCount; i++)
                {
                    emptySeats[i].SetActive(true);
                    emptySeats[i].transform.SetAsLastSibling();
                }
            }
        }
    }
}
