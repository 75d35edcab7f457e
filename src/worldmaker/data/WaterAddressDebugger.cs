/*
 * Each frame, shows on an optional TextMesh the water district under this object, with its id, its
 * name and the nearest address from its POI data. Shows a notice instead when no water district
 * contains the point.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using System;
using UnityEngine;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;

namespace com.drarezo.worldmaker.data
{
    public class WaterAddressDebugger : MonoBehaviour
    {
        public TextMesh text;

        // Update is called once per frame
        void Update()
        {
            if (text != null)
            {
                var district = GetWaterDistrict();
                if (district == null)
                {
                    text.text = "No district found";
                }
                else
                {
                    text.text = district.DistrictBounds.id + " - " + district.DistrictName + Environment.NewLine + "address: " + Environment.NewLine + district.POI.GetNearestAddress1(transform.position);
                }
            }
        }

        public District GetWaterDistrict()
        {
            // Drops the Y coordinate, so only the X/Z position decides the district.
            return GameManager.instance.CityArea.GetWaterDistrictForPoint(transform.position.ToVector2WithoutY());
        }
    }
}
