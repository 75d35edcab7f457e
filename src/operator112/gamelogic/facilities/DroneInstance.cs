/*
 * Saved data for a drone: the facility record plus its patrol route as world-space points.
 */
using System;
using System.Collections.Generic;
using com.drarezo.operator112.managers;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities
{
    [Serializable]
    public class DroneInstance : FacilityInstance
    {
        /// <summary>
        /// World-space route; Drone.Init turns each point back into Unity space, and
        /// Drone.AddPathPoint appends to it.
        /// </summary>
        public List<Vector2> points;

        public DroneInstance(FacilitiesManager.FacilitiesObjectType facilitiesObjectType, Vector3 assignedPlace, Guid id) : base(facilitiesObjectType, assignedPlace, id)
        {
            // Seeded with the placement point, so a new drone's route starts where the drone was
            // placed.
            points = new List<Vector2>
            {
                GameManager.instance.cityGameObject.posMapper.ToWorldSpace(assignedPlace)
            };
        }
    }
}
