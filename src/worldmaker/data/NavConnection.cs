using System.Collections.Generic;
using System.Linq;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using com.drarezo.worldmaker.data.traffic;
using Pathfinding;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    /// <summary>
    /// One direction of a road between two nodes, carrying the traffic model's state.
    /// </summary>
    public class NavConnection : IObjectOnMap
    {
        public readonly long id;
        public readonly bool isReverse; // true if its a reverse direction of a two way road
        public readonly int routeIndex;
        public NavNode from;
        public NavNode to;
        public readonly uint cost;
        public readonly PointNode firstInteriorNode; // if the graph has interior nodes, the one closer to the from NavNode
        public readonly List<CityPointNode> interiorNodes;
        public readonly long roadClass;
        public readonly float lengthM;
        public readonly int lanes;
        public readonly bool boundary; // are these nodes a boundaries from a different map backbone
        public readonly string name;
        public float[] trafficRouting;
        public float trafficEmission;   // capacity generation per 1000 entities (Schools, Houses, Construction sites, tourist attractions)
        public float trafficAttraction; // capacity attracted per 1000 (used for Downtown, Corporate, HealthCare, Stadiums, Parks, Museums, universities)
        public float effectiveTrafficAttraction;
        public float tempTrafficAttraction;
        public List<float> congestion;
        public List<float> tempCongestion;  // used to temporary store the congestion level from the current pass for calculating the next pass
        public float tempRealIngress;
        public float tempDesiredIngress;
        public float carTrafficCongestion;  // used for car path blocked fraction

        /* roadCapacity in entities/second total capacity that the road has/can support
                                    during an hour with 3600 seconds
                                    it does not take into account the percentage of drivers, just the physical capacity
                                    capacity per seconds is calculated from the lanes and the length of the lane*/
        public float roadCapacity;
        public NavConnection(
            long id_,
            bool isReverse_,
            int routeIndex_,
            NavNode from_,
            NavNode to_,
            List<CityPointNode> interiorNodes_,
            long roadClass_,
            float lengthM_,
            int lanes_,
            bool boundary_,
            long? districtId_,
            string name_,
            uint cost_ = 1,
            float trafficEmission_ = 0f,
            float trafficAttraction_ = 0f)
        {
            id = id_;
            isReverse = isReverse_;
            routeIndex = routeIndex_;
            from = from_;
            to = to_;
            roadClass = roadClass_;
            cost = cost_;
            districtId = districtId_;
            interiorNodes = interiorNodes_;
            if (isReverse_)
            {
                // Interior nodes are stored in forward order, so a reverse connection starts from
                // the last one.
                firstInteriorNode = interiorNodes.Count > 0 ? interiorNodes.Last() : null;
            }
            else
            {

                firstInteriorNode = interiorNodes.Count > 0 ? interiorNodes.First() : null;
            }
            trafficEmission = trafficEmission_;
            trafficAttraction = trafficAttraction_;
            lengthM = lengthM_;
            // A zero or negative length is replaced by 3 m so capacity and slot count stay
            // positive.
            if (lengthM <= 0.0f)
            {
                lengthM = 3.0f;
            }
            // At least one lane is kept even when the input gives zero or fewer.
            lanes = System.Math.Max(1, lanes_);
            boundary = boundary_;
            // One congestion slot per started 200 m of road, e.g. 450 m gives 3 slots, and 3 m
            // gives 1.
            int slots = Mathf.CeilToInt(lengthM / 200f);
            congestion = new List<float>(slots);
            tempCongestion = new List<float>(slots);
            for (int i = slots; i > 0; i--)
            {
                congestion.Add(0);
                tempCongestion.Add(0);
            }

            this.name = name_;
            // Computed last because it reads fields of this connection, which must already be set.
            roadCapacity = TrafficCongestionUpdater.RoadCapacityLimit(this);
        }

        /// <summary>
        /// The connection is placed on the map at its end node.
        /// </summary>
        public Vector3 GetPoint()
        {
            return to.position;
        }
        public string GetAddress()
        { return name; }

        public string GetName()
        { return name; }
        //for traffic model - entities trying to use this connection but it was full
        public void MarkFull()
        { markFull = true; }
        public bool GetMarkFull()
        { return markFull; }
        //for traffic model - reset the state before the next pass
        public void UnMarkFull()
        { markFull = false; }
        private bool markFull;
        public bool ignoreForTraffic;
        public bool cellBoundary;
        public bool backboneAdjacent;
        public long? districtId;
    }
}
