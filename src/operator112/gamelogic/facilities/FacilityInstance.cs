/*
 * Holds the saved state of one placed facility and spawns its scene object from it. The position
 * is stored twice, in Unity space and in world coordinates. SpawnFacilityObj rebuilds the Unity
 * position from the world coordinates before placing the object and calling its Init.
 */
using System;
using com.drarezo.operator112.managers;
using FullSerializer;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic.facilities
{
    [Serializable]
    public class FacilityInstance
    {
        /// <summary>
        /// Private fields marked fsProperty are still written and read by FullSerializer.
        /// </summary>
        [fsProperty] private readonly FacilitiesManager.FacilitiesObjectType facilitiesObjectType;

        public Guid Id { get; private set; }
        [fsProperty] private Vector3 assignedPlace;
        [fsProperty] private Vector2 worldCoordinates;


        public FacilityInstance(FacilitiesManager.FacilitiesObjectType facilitiesObjectType, Vector3 assignedPlace, Guid id)
        {
            this.facilitiesObjectType = facilitiesObjectType;
            this.assignedPlace = assignedPlace;
            Id = id;
            // World coordinates are derived here and in AssignToPlace, so the two stored positions
            // stay matched.
            worldCoordinates = GameManager.instance.cityGameObject.posMapper.ToWorldSpace(assignedPlace);
        }

        public void AssignToPlace(Vector3 position)
        {
            assignedPlace = position;
            worldCoordinates = GameManager.instance.cityGameObject.posMapper.ToWorldSpace(assignedPlace);
        }

        public void SpawnFacilityObj(FacilitiesManager facilitiesManager)
        {
            FacilityObject obj = FacilitiesManager.SpawnFacilityObj(facilitiesObjectType);
            obj.SetId(Id);
            obj.transform.SetParent(facilitiesManager.GetFacilityParent());
            // The Unity position is rebuilt from the saved world coordinates, passing y and then
            // x.
            assignedPlace = GameManager.instance.cityGameObject.posMapper.toUnitySpace(worldCoordinates.y, worldCoordinates.x); //kurwa, aqurat swrotem sie dzieli te wartosxci
            obj.transform.position = assignedPlace;
            // Init receives this instance so that subclasses such as Drone can read their extra
            // saved data.
            obj.Init(this);
            obj.facilityObjHighlighter.HideHighlightObj(null);
            obj.SetScale();
        }
    }
}
