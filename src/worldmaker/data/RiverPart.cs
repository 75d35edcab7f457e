/*
 * Builds a graph of connected river segments and walks a single segment to place flood points.
 * AddNextRivers links each segment to those that start where it ends, sharing one dictionary so
 * each OSM river gets exactly one RiverPart. RiverPartFloodPoints advances along one segment's
 * coordinates by a given distance per call and shifts each result sideways, alternating sides.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class RiverPart
    {
        public RiverPart(OsmNamedPolygon osmRiver)
        {
            OsmRiver = osmRiver;
        }

        public OsmNamedPolygon OsmRiver { get; private set; }

        public List<RiverPart> NextRivers { get; private set; }

        /// <summary>
        /// Depth-first. A candidate matches when its first point lies within 0.1 units of this
        /// segment's last point (squared distance under 0.01). A part is registered in usedRivers
        /// before its own recursion, so cyclic data terminates. The length value grows only by the
        /// coordinate counts of newly created parts.
        /// </summary>
        public void AddNextRivers(List<OsmNamedPolygon> allRivers, Dictionary<OsmNamedPolygon, RiverPart> usedRivers, ref int length)
        {
            NextRivers = new List<RiverPart>();
            for (int i = allRivers.Count - 1; i >= 0; i--)
            {
                if ((allRivers[i].worldCoordinates[0] - OsmRiver.worldCoordinates.Last()).sqrMagnitude < 0.01f && allRivers[i] != OsmRiver)
                {
                    RiverPart river;
                    if (usedRivers.ContainsKey(allRivers[i]))
                    {
                        river = usedRivers[allRivers[i]];
                    }
                    else
                    {
                        river = new RiverPart(allRivers[i]);
                        usedRivers.Add(allRivers[i], river);
                        length += allRivers[i].worldCoordinates.Length;
                        river.AddNextRivers(allRivers, usedRivers, ref length);
                    }
                    NextRivers.Add(river);
                }
            }
        }
    }

    public class RiverPartFloodPoints
    {
        public RiverPart river;
        public int currentIndex;
        public int rotation;

        public Vector3 currentPoint;

        public RiverPartFloodPoints(RiverPart river, int startingIndex)
        {
            this.river = river;
            this.currentIndex = startingIndex;
            // Sets a random starting side. GetPointWithOffset flips it after each point, so the
            // offsets alternate.
            this.rotation = UnityEngine.Random.value < 0.5f ? 90 : -90;
            // A startingIndex past the end uses the first point but keeps the index, so NextPoint
            // returns null on its first call.
            currentPoint = river.OsmRiver.worldCoordinates.Length <= startingIndex ? river.OsmRiver.worldCoordinates[0] : river.OsmRiver.worldCoordinates[startingIndex];
        }

        public Vector3? NextPoint(float distance)
        {
            while (currentIndex < river.OsmRiver.worldCoordinates.Length - 1)
            {
                // Subtracts the distance to the next vertex; a negative remainder means the target
                // lies on this segment. Example: current point (0,0,0), next vertex (10,0,0) and
                // distance 4 give -6, so the point lands 6 back from the vertex, at (4,0,0).
                distance -= (currentPoint - river.OsmRiver.worldCoordinates[currentIndex + 1]).magnitude;
                if (distance < 0)
                {
                    currentPoint = river.OsmRiver.worldCoordinates[currentIndex + 1] + ((currentPoint - river.OsmRiver.worldCoordinates[currentIndex + 1]).normalized * -distance);
                    return GetPointWithOffset(currentPoint, river.OsmRiver.worldCoordinates[currentIndex]);
                }

                currentIndex++;
                currentPoint = river.OsmRiver.worldCoordinates[currentIndex];
            }

            return null;
        }

        public Vector3 GetPointWithOffset(Vector3 current, Vector3 previous)
        {
            // Rotating the segment direction by ±90° around the up axis gives a horizontal
            // perpendicular, scaled to the configured left/right offset.
            var offset = (Quaternion.AngleAxis(rotation, Vector3.up) * (current - previous)).normalized * Config.instance.devConfig.eventConfig.floodEventConfig.riverLeftRightOffset;
            rotation *= -1;
            return current + offset;
        }
    }
}
