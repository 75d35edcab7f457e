/*
 * Builds river networks from OSM river polygons and walks them to produce flood points.
 * CreateRivers uses each polygon whose first world coordinate lies outside the map rectangle as a
 * starting point. CreateRiver grows a RiverPart graph from that polygon and sums a length as it
 * goes. GetFloodPoints then walks the graph outward, taking one point per active part per round.
 */
using System.Collections.Generic;

namespace com.drarezo.worldmaker.data
{
    public class River
    {
        private River(RiverPart startingPart, int length)
        {
            StartingPart = startingPart;
            Length = length;
        }

        public RiverPart StartingPart { get; private set; }

        public int Length { get; private set; }

        /// <summary>
        /// Each round of the while loop asks every active part for its next point at the given
        /// distance. A part that returns null is dropped, and its NextRivers not yet seen are added
        /// to the list, so branches advance in step. addedRivers stops a part from being queued
        /// twice when branches rejoin, which also lets the loop end on cyclic graphs.
        /// </summary>
        public List<UnityEngine.Vector3> GetFloodPoints(float distance)
        {
            List<UnityEngine.Vector3> results = new List<UnityEngine.Vector3>();

            List<RiverPartFloodPoints> riverNeighbors = new List<RiverPartFloodPoints> { new RiverPartFloodPoints(StartingPart, 1) }, neighborsToAdd;
            UnityEngine.Vector3? newPoint;
            HashSet<RiverPart> addedRivers = new HashSet<RiverPart> { StartingPart };
            while (riverNeighbors.Count > 0)
            {
                for (int i = 0; i < riverNeighbors.Count; i++)
                {
                    newPoint = riverNeighbors[i].NextPoint(distance);
                    if (newPoint != null)
                    {
                        results.Add(newPoint.Value);
                    }
                    else
                    {
                        foreach (var r in riverNeighbors[i].river.NextRivers)
                        {
                            if (!addedRivers.Contains(r))
                            {
                                addedRivers.Add(r);
                                riverNeighbors.Add(new RiverPartFloodPoints(r, 0));
                            }
                        }
                        // Removing at i and stepping i back means the entry that slides into slot
                        // i is not skipped. Parts appended above are reached in the same round.
                        riverNeighbors.RemoveAt(i);
                        i--;
                    }
                }
            }

            return results;
        }

        public static List<River> CreateRivers(List<OsmNamedPolygon> osmRivers, float mapWidth, float mapHeight)
        {
            List<River> rivers = new List<River>();
            foreach(OsmNamedPolygon river in osmRivers)
            {
                UnityEngine.Vector3 location = river.worldCoordinates[0];
                // Only polygons that start outside the map become rivers. With width 100 and
                // height 50, a first point at x 10, z -20 is inside and is skipped, while one at z
                // 5 starts a river.
                if (!IsInMapBounds(location, mapWidth, mapHeight))
                {
                    rivers.Add(CreateRiver(osmRivers, river));
                }
            }
            return rivers;
        }

        public static River CreateRiver(List<OsmNamedPolygon> osmRivers, OsmNamedPolygon startingRiver)
        {
            RiverPart startingRiverPart = new RiverPart(startingRiver);
            Dictionary<OsmNamedPolygon, RiverPart> alreadyAdded = new Dictionary<OsmNamedPolygon, RiverPart>();
            alreadyAdded.Add(startingRiver, startingRiverPart);
            // The length starts as the starting polygon's coordinate count and is passed by ref so
            // AddNextRivers can add to it.
            int startingLength = startingRiver.worldCoordinates.Length;
            startingRiverPart.AddNextRivers(osmRivers, alreadyAdded, ref startingLength);
            return new River(startingRiverPart, startingLength);
        }

        public static bool IsInMapBounds(UnityEngine.Vector3 point, float width, float height)
        {
            // The map spans x from 0 to width and z from 0 down to -height, and both edges count
            // as inside.
            return point.x >= 0 && point.x <= width && point.z <= 0 && point.z >= -height;
        }
    }
}
