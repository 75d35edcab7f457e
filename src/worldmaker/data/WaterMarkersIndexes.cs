/*
 * Decides which name to show for a point on water, using two grids of POIs: fine cells of size 1
 * and coarse cells of size 4. Each POI is placed into both grids as it is added. A lookup prefers
 * a real name from the fine cell, then from the coarse cell, then a localized water type, and
 * finally the water body's Name.
 */
using com.drarezo.utilities.math;
using System.Collections.Generic;

namespace com.drarezo.worldmaker.data
{
    public class WaterMarkersIndexes
    {
        public const float INDEX_CELL_SIZE = 1f;
        public const float LARGE_INDEX_CELL_SIZE = 4f;

        private WaterDistrictPolygons waterPolygons;
        private Dictionary<int, OsmPOI> poiIndexes = new Dictionary<int, OsmPOI>();
        private Dictionary<int, OsmPOI> poiLargerIndexes = new Dictionary<int, OsmPOI>();

        public WaterMarkersIndexes(WaterDistrictPolygons waterPolygons)
        {
            this.waterPolygons = waterPolygons;
        }

        public void AddPoiIndex(OsmPOI poi)
        {
            int index = Math2d.GetPlaneIndex(poi.GetPoint(), INDEX_CELL_SIZE);
            int largerIndex = Math2d.GetPlaneIndex(poi.GetPoint(), LARGE_INDEX_CELL_SIZE);
            SetIndexPoi(poi, poiIndexes, index);
            SetIndexPoi(poi, poiLargerIndexes, largerIndex);
        }

        /// <summary>
        /// The first POI in a cell is kept unless it has no name or is named "sea"; in that case a
        /// newer POI replaces it, so named POIs win over unnamed ones.
        /// </summary>
        public void SetIndexPoi(OsmPOI poi, Dictionary<int, OsmPOI> indexes, int index)
        {
            if (!indexes.ContainsKey(index) || string.IsNullOrEmpty(indexes[index].name)
                || indexes[index].name == "sea")
            {
                indexes[index] = poi;
            }
        }

        /// <summary>
        /// A fine cell without a usable name defers to a named coarse cell, and otherwise to its
        /// own type's localized label. When no cell matches, waterPolygons.Name is returned, which
        /// stays null until its GetDataFromMarkers runs.
        /// </summary>
        public string GetNearestAddress(UnityEngine.Vector3 point)
        {
            int index = Math2d.GetPlaneIndex(point, INDEX_CELL_SIZE);
            int largerIndex = Math2d.GetPlaneIndex(point, LARGE_INDEX_CELL_SIZE);

            if (poiIndexes.ContainsKey(index))
            {
                if (string.IsNullOrEmpty(poiIndexes[index].name)
                    || poiIndexes[index].name == "sea")
                {
                    if (poiLargerIndexes.ContainsKey(largerIndex)
                        && !string.IsNullOrEmpty(poiLargerIndexes[largerIndex].name)
                        && poiLargerIndexes[largerIndex].name != "sea")
                    {
                        return poiLargerIndexes[largerIndex].name;
                    }
                    else
                    {
                        return LocalizationEditor.LEManager.Get("text.descriptions.waterType_"
                            + WaterDistrictPolygons.NormalizeWaterType(poiIndexes[index].type));
                    }
                }
                else
                {
                    return poiIndexes[index].name;
                }
            }

            if (poiLargerIndexes.ContainsKey(largerIndex))
            {
                if (string.IsNullOrEmpty(poiLargerIndexes[largerIndex].name)
                    || poiLargerIndexes[largerIndex].name == "sea")
                {
                    return LocalizationEditor.LEManager.Get("text.descriptions.waterType_"
                        + WaterDistrictPolygons.NormalizeWaterType(poiLargerIndexes[largerIndex].type));
                }
                else
                {
                    return poiLargerIndexes[largerIndex].name;
                }
            }

            return waterPolygons.Name;
        }
    }
}
