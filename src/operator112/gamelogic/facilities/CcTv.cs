/*
 * Facility that, while its trigger overlaps a collider tagged IncidentDot or Search, registers
 * itself with the Scene above that collider, or with its SearchGrid when there is no Scene.
 * Exiting undoes the same registration, and price and search efficiency come from the dev config.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.util;
using UnityEngine;
using com.drarezo.operator112.gamelogic.incidents;

namespace com.drarezo.operator112.gamelogic.facilities
{
    public class CcTv : FacilityObject
    {
        private int price;

        /// <summary>
        /// Unity calls this when another collider enters the trigger. The Scene lookup runs first,
        /// so a collider under both a Scene and a SearchGrid is added only to the Scene.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("IncidentDot") && !other.CompareTag("Search"))
            {
                return;
            }
            Scene incident = other.GetComponentInParent<Scene>();
            if (incident != null)
            {
                incident.AddCamera(this);
            }
            else
            {
                SearchGrid grid = other.GetComponentInParent<SearchGrid>();
                if (grid != null)
                {
                    grid.AddFacility(this);
                }
            }
        }

        /// <summary>
        /// Mirrors OnTriggerEnter with the same lookup order, so removal reaches the same object
        /// the camera was added to.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("IncidentDot") && !other.CompareTag("Search"))
            {
                return;
            }
            Scene incident = other.GetComponentInParent<Scene>();
            if (incident != null)
            {
                incident.RemoveCamera(this);
            }
            else
            {
                SearchGrid grid = other.GetComponentInParent<SearchGrid>();
                if (grid != null)
                {
                    grid.RemoveFacility(this);
                }
            }
        }
    
        public override FacilitiesManager.FacilitiesObjectType GetFacilitiesType()
        {
            return FacilitiesManager.FacilitiesObjectType.CCTV;
        }

        public override int Price
        {
            get { return Config.instance.devConfig.game.economy.facilityEconomy.cctvPrice; }
        }

        public override float GetSearchEfficiency()
        {
            return Config.instance.devConfig.game.facilities.cctvSearchSolvingEfficiency;
        }
    }
}
