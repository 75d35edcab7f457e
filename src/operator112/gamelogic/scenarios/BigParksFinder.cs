using com.drarezo.operator112.gamelogic.city;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.scenarios
{
    public static class BigParksFinder
    {
        /// <summary>
        /// Represents a node of fire grid cell center in a park
        /// </summary>
        public class ParkNode
        {
            /// <summary>
            /// Coordinates in the fire grid
            /// </summary>
            public readonly Vector2Int position;

            /// <summary>
            /// Number of park nodes within NEIGHBOUR_DIST of this node
            /// </summary>
            public readonly int neighbours;

            public ParkNode(Vector2Int position, int neighbours)
            {
                this.position = position;
                this.neighbours = neighbours;
            }
        }

        /// <summary>
        /// Distance between two nodes to be considered as node to node
        /// </summary>
        public const float NODE_TO_NODE_DIST = 1.25f;

        /// <summary>
        /// Distance around a node within which nothe is considered a neighbour
        /// </summary>
        public const float NEIGHBOUR_DIST = 4.1f;

        /// <summary>
        /// Minimum necessary number of neighbours, otherwise the node is considered a border node
        /// </summary>
        public const int MIN_NEIGHBOURS = 9;

        /// <summary>
        /// Minimum fuel for NS to be ignited
        /// </summary>
        public const float MIN_FUEL = 10;

        /// <summary>
        /// Max number of random picks to do fur randomly select between nodes with initial list size
        /// </summary>
        public const int RANDOM_MAX = 10;

        /// <summary>
        /// Gets the grid position for the big ass fire
        /// </summary>
        /// <param name="allParks"></param>
        /// <param name="bigFireGrid"></param>
        /// <returns></returns>
        public static Vector2Int GetPositionForBigFire(List<IObjectOnMap> allParks, BigFireGrid bigFireGrid)
        {
            // Zero is returned both for no parks and for no usable nodes, so callers cannot tell
            // it from a real cell.
            if (allParks.IsNullOrEmpty()) return Vector2Int.zero;

            // separate parks from one another
            var listOfParks = GetListOfParks(allParks);

            // remove tiny bastards
            RemoveSmallParks(listOfParks);

            // convert to usable park node
            var parkNodes = ConvertToParkNodes(listOfParks, bigFireGrid);

            if (parkNodes.IsNullOrEmpty()) return Vector2Int.zero;

            // random shuffle
            parkNodes.Shuffle();

            // sort by number of neighbours DESC
            parkNodes.Sort((p, q) => q.neighbours.CompareTo(p.neighbours));

            // get a specific sub-part of the list of neighbours to pick randomly later
            var max = Mathf.Min(RANDOM_MAX, parkNodes.Count);
            // At most RANDOM_MAX of the densest nodes are kept, so the fire starts well inside a
            // large park.
            parkNodes = parkNodes.GetRange(0, max);

            return parkNodes.RandomElement().position;
        }

        /// <summary>
        /// Splits all the parks into separate lists
        /// </summary>
        /// <param name="allParks"></param>
        /// <returns></returns>
        public static List<List<IObjectOnMap>> GetListOfParks(List<IObjectOnMap> allParks)
        {
            var listOfParks = new List<List<IObjectOnMap>>();
            var parksToCheck = new List<IObjectOnMap>();

            // Each pass floods outward from one seed until no close object remains, giving one
            // connected park per pass.
            while (allParks.Count > 0)
            {
                parksToCheck.Add(allParks[0]);
                allParks.RemoveAt(0);

                var park = new List<IObjectOnMap>();

                while (parksToCheck.Count > 0)
                {
                    // Compares squared distance against NODE_TO_NODE_DIST, so objects within about
                    // 1.12 units join the same park.
                    var near = allParks.Where(p => (p.GetPoint() - parksToCheck[0].GetPoint()).sqrMagnitude < NODE_TO_NODE_DIST).ToList();
                    for (var i = 0; i < near.Count; i++)
                    {
                        parksToCheck.Add(near[i]);
                        allParks.Remove(near[i]);
                    }
                    park.Add(parksToCheck[0]);
                    parksToCheck.RemoveAt(0);
                }
                listOfParks.Add(park);
            }
            return listOfParks;
        }

        /// <summary>
        /// Removes parks 
        /// </summary>
        /// <param name="listOfParks"></param>
        public static void RemoveSmallParks(List<List<IObjectOnMap>> listOfParks)
        {
            for (var i = listOfParks.Count - 1; i >= 0; i--)
            {
                // Parks with fewer than 15 objects are dropped.
                if (listOfParks[i].Count < 15) listOfParks.RemoveAt(i);
            }
        }

        /// <summary>
        /// Converts the raw list of parks to park nodes 
        /// </summary>
        /// <param name="listOfParks"></param>
        /// <param name="bigFireGrid"></param>
        /// <returns></returns>
        public static List<ParkNode> ConvertToParkNodes(List<List<IObjectOnMap>> listOfParks, BigFireGrid bigFireGrid)
        {
            var result = new List<ParkNode>();

            for (var i = 0; i < listOfParks.Count; i++)
            {
                for (var j = 0; j < listOfParks[i].Count; j++)
                {
                    // Squared distance again: NEIGHBOUR_DIST of 4.1 means a radius of about 2.02
                    // units, and the node counts itself.
                    var neighbours = listOfParks[i].Where(p => (p.GetPoint() - listOfParks[i][j].GetPoint()).sqrMagnitude < NEIGHBOUR_DIST);
                    // Nodes with fewer than MIN_NEIGHBOURS are treated as park border and skipped.
                    if (neighbours.Count() < MIN_NEIGHBOURS) continue;
                    
                    var cell = bigFireGrid.FireGridCell(listOfParks[i][j].GetPoint());
                    // Cells with fuel at or below MIN_FUEL are excluded so the chosen cell can
                    // ignite.
                    if(bigFireGrid.GetFuel(cell) > MIN_FUEL)
                        result.Add(new ParkNode(cell, neighbours.Count()));
                }
            }
            return result;
        }
    }
}
