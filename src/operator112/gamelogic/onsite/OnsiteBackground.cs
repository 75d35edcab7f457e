/*
 * Gives an onsite scene background the positions that its movers need. It returns a random spawn
 * point inside one of the named box areas. It also returns the side points of the doorways that
 * lie between two x positions, ordered so a path from start to end can go through them.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.incidents;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.onsite
{
    public class OnsiteBackground : MonoBehaviour
    {
        public Transform imagesContainer;
        public Transform[] doorWays;
        private const float DOOR_MARGIN = 2f;
        public BoxCollider[] spawnAreas;

        /// <summary>
        /// If no container is assigned in the inspector, a direct child named "Image" is used. That
        /// lookup can still give null.
        /// </summary>
        void Awake()
        {
            if (imagesContainer == null)
            {
                Debug.LogWarningFormat("Image container not set on scene '{0}' - using default",
                    gameObject.name);

                imagesContainer = transform.Find("Image");
            }
        }

        /// <summary>
        /// An empty spawnArea name, or a name no area matches, falls back to the first area; an
        /// unmatched name also logs a warning. First throws if spawnAreas is empty.
        /// </summary>
        public Vector3 GetSpawnCoordinates(IncidentElementBase onsiteItem)
        {
            BoxCollider spawnArea;

            if (string.IsNullOrEmpty(onsiteItem.spawnArea))
            {
                spawnArea = spawnAreas.First();
            }
            else
            {
                spawnArea = spawnAreas.Where(a => a.gameObject.name == onsiteItem.spawnArea).FirstOrDefault();

                if (spawnArea == null)
                {
                    Debug.LogWarningFormat("Onsite item '{0}' requested non-existing spawnArea '{1}' in '{2}'",
                        onsiteItem.id, onsiteItem.spawnArea, gameObject.name);

                    spawnArea = spawnAreas.First();
                }
            }

            // Only the box size and the area transform's local position are used; the collider's
            // own center, rotation and scale are ignored.
            Vector3 boxsize = spawnArea.size;
            Vector3 currentCenter = spawnArea.transform.localPosition;

            float x = Random.Range(
                        currentCenter.x - boxsize.x / 2f,
                        currentCenter.x + boxsize.x / 2f
                    ),
                  y = Random.Range(
                        currentCenter.y - boxsize.y / 2f,
                        currentCenter.y + boxsize.y / 2f
                    );

            // The box's y range becomes the z of the result, and y is 0. For example, center (4,
            // 2) with size (2, 6) gives x in [3, 5] and z in [-1, 5].
            return new Vector3(x, 0f, y);
        }

        /// <summary>
        /// Only doorways strictly between start.x and end.x count, so equal x values give an empty
        /// list. Each doorway adds a point DOOR_MARGIN on each side. For example, start.x 0, end.x
        /// 10 and a door at x 5 give (3, 0, z) then (7, 0, z).
        /// </summary>
        public List<Vector3> GetDoorsForPath(Vector3 start, Vector3 end)
        {
            if (this.doorWays == null)
            {
                return new List<Vector3>();
            }

            var validDoorways = (start.x < end.x ? this.doorWays.Where(dw => dw.position.x > start.x && dw.position.x < end.x) : this.doorWays.Where(dw => dw.position.x < start.x && dw.position.x > end.x));

            const float doorMargin = DOOR_MARGIN;

            var positions = validDoorways
                    .OrderBy(dw => dw.position.x)
                    .Select(dw => dw.position)
                    .ToList();

            var doorPositions = new List<Vector3>();
            foreach (var v in positions)
            {
                doorPositions.Add(new Vector3(v.x - doorMargin, 0, v.z));
                doorPositions.Add(new Vector3(v.x + doorMargin, 0, v.z));
            }


            // The points are sorted by ascending x, so for a leftward path they are reversed to
            // run from start towards end.
            if (start.x > end.x)
                doorPositions.Reverse();

            return doorPositions;
        }
    }

}
