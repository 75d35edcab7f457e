/*
 * A District representing one body of water. Set runs as a coroutine: it binds the
 * WaterDistrictPolygons and matches it to a saved ExistingWater record or creates one. It then
 * derives the district id and name and waits for mesh generation. SetPois later spawns the ports
 * and assigns the beaches to land districts.
 */
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.extensions;
using EPPZ.Geometry.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.com.drarezo.worldmaker.rendering;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class WaterDistrict : District
    {
        /// <summary>
        /// Water ids are WATER_ID minus the record id; for example, record 3 gives -1003.
        /// </summary>
        public const long WATER_ID = -1000;
        public const char WATER_ICON = '≋';

        public WaterDistrictPolygons WaterPolygons { get; private set; }

        public ExistingWater ExistingWater { get; private set; }

        public override string DistrictName
        {
            get
            {
                return "≋" + base.DistrictName;
            }
        }

        public override float DistrictIncidentArea
        {
            get
            {
                // Uses the assigned weight rather than a geometric area.
                return InicidentWeight;
            }
        }

        public override IDistrictPOI POI
        {
            get
            {
                return WaterPolygons.WaterPOI;
            }
        }

        public WaterDebug WaterDebug { get; private set; }

        public bool SpawnInitialSquads { get; private set; }

        public float InicidentWeight { get; set; }

        public override int DefaultRenderQueue
        {
            get
            {
                return 1999;
            }
        }

        public override int SelectedRenderQueue
        {
            get
            {
                return 2002;
            }
        }

        public IEnumerator Set(WaterDistrictPolygons waterSpawnPoints, SpawnedPois spawnedPois, List<ExistingWater> waterToCheck)
        {
            WaterPolygons = waterSpawnPoints;

            // Runs first because the district id below is derived from ExistingWater.
            SetExistingWater(spawnedPois, waterToCheck);

            DistrictBounds = new DistrictBounds { id = WATER_ID - ExistingWater.id, name = waterSpawnPoints.Name };
            gameObject.name = "Water" + DistrictBounds.id;

            WaterDebug = new WaterDebug(waterSpawnPoints);

            // The caller's coroutine waits here until the meshes are generated.
            yield return waterSpawnPoints.GenerateMeshes();
        }

        public void SetExistingWater(SpawnedPois spawnedPois, List<ExistingWater> waterToCheck)
        {
            // A record matches when its stored identifier, mapped to Unity space, lies inside this
            // water. The loop runs backwards so RemoveAt is safe, and a matched record is removed
            // so no other district can claim it.
            for (int i = waterToCheck.Count - 1; i >= 0; i--)
            {
                if (WaterPolygons.Water.ContainsPoint(WaterPolygons.posMapper.toUnitySpace(waterToCheck[i].identifier)))
                {
                    ExistingWater = waterToCheck[i];
                    waterToCheck.RemoveAt(i);
                    break;
                }
            }
            if (ExistingWater == null)
            {
                // A new record takes the current count as its id, so ids follow insertion order:
                // with 2 saved waters, the new one gets 2. Initial squads are flagged both here
                // and in the level data.
                ExistingWater = new ExistingWater { id = spawnedPois.waters.Count, identifier = WaterPolygons.GetPointForIdentifier() };
                spawnedPois.waters.Add(ExistingWater);
                SpawnInitialSquads = true;
                LevelDataHelper.GetLevelData().spawnNewSquads = true;
            }
        }

        //Only show borders when the user sets the option
        public void ToggleWaterBorders(bool toggle)
        {
            if (!borderRenderers.IsNullOrEmpty())
            {
                for (int i = 0; i < borderRenderers.Count; i++)
                {
                    borderRenderers[i].enabled = toggle;
                }
            }
        }

        public override void SetHighlightArea(bool active, bool playSound = true)
        {
            base.SetHighlightArea(active, playSound);

            //Always show borders in Districts view 
            if (active)
            {
                ToggleWaterBorders(true);
            }
            else if (!Config.instance.playerConfig.display.waterBorders && ManagementUI.instance.CurrentInfo != InfoType.DISTRICTS)
            {
                ToggleWaterBorders(false);
            }
        }

        public void SetPois(ExistingWater existingWater, Vector2? botLeft, Vector2? topRight, Dictionary<int, List<OsmRoute>> mapIndexes, CityArea cityArea)
        {
            // visually in scene port container
            GameObject container = new GameObject("ports");
            // Ports are parented under a child "ports" object of this district.
            container.transform.parent = transform;

            WaterPolygons.WaterPOI.AddPorts(existingWater, botLeft, topRight, WaterPolygons.posMapper);

            WaterPolygons.WaterPOI.SpawnPorts(container.transform);
            existingPois = WaterPolygons.WaterPOI.GetExistingPois();

            // mapIndexes and cityArea are used only here, for the beach assignment.
            WaterPolygons.AssignBeachesToLandDistricts(mapIndexes, cityArea);
        }
    }
}
