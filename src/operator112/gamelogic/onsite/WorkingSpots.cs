/*
 * Manages eight standing positions in a ring around an on-site object, where fighters gather to
 * work on it. Each fighter is given the nearest free spot to where it stands, the world position
 * comes from adding the object's position to the spot's offset, and spots are freed one fighter at
 * a time or all at once.
 */
using com.drarezo.utilities.extensions;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class WorkingSpots
    {
        public class WorkingSpot
        {
            public Vector3 offset;
            public IFightable takenBy;

            public WorkingSpot(Vector3 offset)
            {
                this.offset = offset;
            }
        }

        WorkingSpot[] spots;

        public WorkingSpots()
        {
            // The four straight-ahead and sideways spots lie 1.5 units out, and the four diagonal
            // spots about 1.41 units out at (±1, ±1).
            spots = new WorkingSpot[8];
            spots[0] = new WorkingSpot(new Vector3(0, 0, 1.5f));
            spots[1] = new WorkingSpot(new Vector3(1, 0, 1));
            spots[2] = new WorkingSpot(new Vector3(1.5f, 0, 0));
            spots[3] = new WorkingSpot(new Vector3(1, 0, -1));
            spots[4] = new WorkingSpot(new Vector3(0, 0, -1.5f));
            spots[5] = new WorkingSpot(new Vector3(-1, 0, -1));
            spots[6] = new WorkingSpot(new Vector3(-1.5f, 0, 0));
            spots[7] = new WorkingSpot(new Vector3(-1, 0, 1));
        }

        /// <summary>
        /// A member that already holds a spot keeps it and an error is logged. Otherwise it gets
        /// the free spot nearest by squared distance; for example, offset (2, 0, 0.2) picks (1.5,
        /// 0, 0) at 0.29. When all eight spots are taken, nothing is assigned.
        /// </summary>
        public void AssignSpotForMember(IFightable member, Vector3 memberOffset)
        {
            for (int i = 0; i < spots.Length; i++)
            {
                if (spots[i].takenBy == member)
                {
                    Debug.LogError("AssignSpotForMember spootalready taken by this member this error");
                    return;
                }
            }

            float minDistance = float.MaxValue;
            WorkingSpot nearestSpot = null;
            for (int i = 0; i < spots.Length; i++)
            {
                if (spots[i].takenBy != null)
                {
                    continue;
                }

                var distance = Vector3.SqrMagnitude(spots[i].offset - memberOffset);
                if (distance < minDistance)
                {
                    nearestSpot = spots[i];
                    minDistance = distance;
                }
            }

            if (nearestSpot != null)
            {
                nearestSpot.takenBy = member;
            }
        }

        /// <summary>
        /// A member without a spot gets a random spot, which another member may already hold.
        /// </summary>
        public Vector3 GetSpotForMember(IFightable member, Vector3 objectPosition)
        {
            for (int i = 0; i < spots.Length; i++)
            {
                if (spots[i].takenBy == member)
                {
                    return spots[i].offset + objectPosition;
                }
            }

            return spots.RandomElement().offset + objectPosition;
        }

        /// <summary>
        /// Checks every spot, so any duplicate assignment for the member is cleared as well.
        /// </summary>
        public void RemoveFromSpot(IFightable member)
        {
            for (int i = 0; i < spots.Length; i++)
            {
                if (spots[i].takenBy == member)
                {
                    spots[i].takenBy = null;
                }
            }
        }

        public void FreeAllSpots()
        {
            for (int i = 0; i < spots.Length; i++)
            {
                spots[i].takenBy = null;
            }
        }
    }
}
