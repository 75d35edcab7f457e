/*
 * Defines the map records a city tile carries: shapes, buildings, roads, points of interest,
 * models, traffic summaries and a fire/water minigrid. It also merges the records of several tiles
 * into one CityData. Each CityData adds itself to a static list when its constructor runs, and
 * CityData.CleanStatic walks that list, asks each shape to drop its coordinate arrays and then
 * empties the list. CityDataParser.merge concatenates each tile's arrays, removes repeated shapes
 * through their equality, and may drop minor roads. It then stitches the per-tile minigrids into
 * one grid, placing each tile by its localX and localY.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;
using MessagePack;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using System.Linq;
using UnityEngine.Networking;
using com.drarezo.operator112.util;
using com.drarezo.utilities.extensions;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.collections;
using com.drarezo.utilities;
using com.drarezo.worldmaker.builder;

namespace com.drarezo.worldmaker.data
{
    /// <summary>
    /// Base map shape whose identity is its id alone unless a subclass overrides Equals, as OsmPOI
    /// does; this is what lets Distinct in merge drop a shape that appears in more than one tile.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class OsmShape : IObjectOnMap
    {
        [Key("id")]
        public long id;
        [Key("x")]
        public float[] x;
        [Key("y")]
        public float[] y;
        [Key("tri")]
        public int[] tri;

        /// <summary>
        /// Not serialized, so it is filled in after loading; GetPoint reads it to find the center.
        /// </summary>
        [IgnoreMember]
        public Vector3[] worldCoordinates;

        [Key("lengthM")]
        public float lengthM;

        /// <summary>
        /// Center cached by GetPoint; it stays stale after worldCoordinates change until
        /// ResetCenter clears it.
        /// </summary>
        private Vector3? center;
        /// <summary>
        /// Runtime flag set and cleared by MarkFull and UnMarkFull; not serialized, so every
        /// deserialized shape starts unmarked.
        /// </summary>
        [IgnoreMember]
        bool markFull = false;
        /// <summary>
        /// Drops the geometry arrays so they can be collected; center is not cleared, so a value
        /// GetPoint cached earlier is still returned afterwards.
        /// </summary>
        public virtual void CleanStaticLocal()
        {
            x = null;
            y = null;
            tri = null;
            worldCoordinates = null;
            x = null;
            y = null;
            tri = null;
        }
        public Vector3 GetPoint()
        {
            // The first call computes the center from worldCoordinates, and later calls return the
            // cached value without recomputing.
            center = center ?? builder.Utils.GetCenter(worldCoordinates);
            return center.Value;
        }
        public void ResetCenter()
        {
            center = null;
        }
        /// <summary>
        /// Base shapes have no address; subclasses return a road name with a house number, a
        /// building address or a POI name.
        /// </summary>
        public virtual string GetAddress()
        {
            return String.Empty;
        }
        public virtual string GetName()
        {
            return "osmShape_" + id;
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var os = obj as OsmShape;
            if (os == null)
                return false;

            // Only the ids are compared, so an OsmBuilding and an OsmRoute with the same id are
            // equal here.
            return os.id == id;
        }
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public void MarkFull()
        {
            markFull = true;
        }

        public bool GetMarkFull()
        {
            return markFull;
        }

        public void UnMarkFull()
        {
            markFull = false;
        }
    }

    [Serializable]
    [MessagePackObject]
    public class OsmPolygon : OsmShape
    {
        [Key("meta")]
        public String[] meta;
        [Key("holes")]
        public OsmShape[] holes;
        /// <summary>
        /// Holes are cleaned first, then this polygon's meta and its own arrays are released
        /// through the base method.
        /// </summary>
        public override void CleanStaticLocal()
        {
            if (holes != null)
            {
                foreach (var item in holes)
                {
                    item.CleanStaticLocal();
                }
            }
            meta = null;
            base.CleanStaticLocal();
        }
    }

    [Serializable]
    [MessagePackObject]
    public class OsmNamedPolygon : OsmPolygon
    {
        [Key("name")]
        public String name;
    }

    [Serializable]
    [MessagePackObject]
    public class OsmLine : OsmShape
    {
        [Key("meta")]
        public String[] meta;
    }

    [Serializable]
    [MessagePackObject]
    public class TrafficData
    {
        [Key("emission")]
        public float emission;
        [Key("attraction")]
        public float attraction;
    }

    /// <summary>
    /// Road segment linking the source and target ids, with a cost for each direction and lane
    /// counts; merge can filter these by roadClass.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class OsmRoute : OsmLine
    {
        [Key("source")]
        public long source;

        [Key("target")]
        public long target;

        [Key("cost")]
        public float cost;

        [Key("reverseCost")]
        public float reverseCost;

        [Key("isBridge")]
        public bool isBridge;

        [Key("bridgeId")]
        public long bridgeId;

        [Key("rampUp")]
        public bool rampUp;

        [Key("rampDown")]
        public bool rampDown;

        [Key("roadClass")]
        public long roadClass;

        [Key("lanesForward")]
        public long lanesForward;

        [Key("lanesReverse")]
        public long lanesReverse;

        [Key("name")]
        public string name;

        [Key("trafficData")]
        public TrafficData trafficData;

        /// <summary>
        /// Runtime-only fields, excluded from serialization, so they are set after loading.
        /// </summary>
        [IgnoreMember]
        public bool boundary;

        [IgnoreMember]
        public long? districtId;

        /// <summary>
        /// Address built by GetAddress on its first call with a name and returned unchanged
        /// afterwards.
        /// </summary>
        string adrres;

        /// <summary>
        /// Unnamed roads return null; otherwise the name plus a random house number is built once
        /// and kept, so a road named "Oak" might yield "Oak 57" on every call.
        /// </summary>
        public override string GetAddress()
        {

            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            else if (String.IsNullOrEmpty(adrres))
            {
                // UnityEngine.Random.Range with int arguments excludes the upper bound, so house
                // numbers run from 1 to 299.
                adrres = !String.IsNullOrEmpty(name) ? name + " " + UnityEngine.Random.Range(1, 300) : String.Empty;
            }
            return adrres;
        }

        /// <summary>
        /// Unlike GetAddress, draws a fresh random house number on each call and stores nothing.
        /// </summary>
        public string GetNewAddress()
        {

            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            else
            {
                return !String.IsNullOrEmpty(name) ? name + " " + UnityEngine.Random.Range(1, 300) : String.Empty;
            }
        }
    }

    [Serializable]
    [MessagePackObject]
    public class TrafficSummary : OsmShape
    {
        [Key("totalTraffic")]
        public TrafficData totalTraffic;
    }

    [Serializable]
    [MessagePackObject]
    public class OsmBuilding : OsmPolygon
    {
        [Key("minHeight")]
        public float minHeight;

        [Key("height")]
        public float height;

        [Key("roofShape")]
        public string roofShape;

        [Key("address")]
        public string address;

        [Key("amenity")]
        public string amenity;

        public override string GetAddress()
        {
            return address;
        }
    }

    [Serializable]
    [MessagePackObject]
    public class OsmPOI : OsmPolygon
    {
        [Key("name")]
        public string name;

        [Key("type")]
        public string type;

        [Key("isBuilding")]
        public bool isBuilding;

        [IgnoreMember]
        [fsIgnore]
        public POIObject poiObject;

        public override string GetAddress()
        {
            return name;
        }
        /// <summary>
        /// Type plus id, e.g. type "hospital" with id 42 gives "hospital_42".
        /// </summary>
        public override string GetName()
        {
            return type + "_" + id;
        }
        /// <summary>
        /// Stricter than the base equality: id, isBuilding and type must all match, so two POIs
        /// that share an id but differ in isBuilding both survive Distinct.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var os = obj as OsmPOI;
            if (os == null)
                return false;

            return os.id == id && os.isBuilding == isBuilding && type.GetHashCode() == os.type.GetHashCode();
        }
        /// <summary>
        /// Uses only id and isBuilding; objects equal under Equals share both values, so equal
        /// objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {

            return id.GetHashCode() + isBuilding.GetHashCode();
        }
    }

    [Serializable]
    [MessagePackObject]
    public class FixedModel : OsmShape
    {
        [Key("modelName")]
        public string modelName;
    }

    /// <summary>
    /// Per-tile grids; when tiles are merged, the first index is offset by the tile's localY and
    /// the second by its localX, and resolution must match across tiles.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class MinigridData
    {
        [Key("resolution")]
        public int resolution;

        [Key("fireFuel")]
        public double[][] fireFuel;

        [Key("fireInitEnergy")]
        public double[][] fireInitEnergy;

        [Key("hasWater")]
        public int[][] hasWater;
    }

    [MessagePackObject]
    public class WaterData
    {
        [Key("water")]
        public OsmPolygon[] water;

        [Key("beaches")]
        public OsmPOI[] beaches;

        [Key("poi")]
        public OsmPOI[] poi;

        [Key("sea")]
        public OsmPolygon[] sea;

        [Key("rivers")]
        public OsmNamedPolygon[] rivers;
    }

    [Serializable]
    [MessagePackObject]
    public class CityData
    {
        /// <summary>
        /// Tile position in the loaded grid, set outside serialization; MergeArrays uses it to
        /// place this tile's minigrid cells.
        /// </summary>
        [IgnoreMember]
        public int localX;

        [IgnoreMember]
        public int localY;

        [Key("buildings")]
        public OsmBuilding[] buildings;

        [Key("models")]
        public FixedModel[] models;

        [Key("highways")]
        public OsmRoute[] highways;

        [Key("constructionAreas")]
        public OsmPolygon[] constructionAreas;

        [Key("poi")]
        public OsmPOI[] poi;

        [Key("minigridData")]
        public MinigridData minigridData;

        [Key("trafficSummaryPoints")]
        public TrafficSummary[] trafficSummaryPoints;

        [Key("intersectingAreas")]
        public long[] intersectingAreas;

        /// <summary>
        /// Holds every CityData whose constructor ran, including the merged one from merge, until
        /// CleanStatic empties it.
        /// </summary>
        private static List<CityData> AllCityData = new List<CityData>();
        public CityData()
        {
            AllCityData.Add(this);
        }
        /// <summary>
        /// Releases the shape data of each registered CityData and starts a new list; instances
        /// created afterwards register in that new list.
        /// </summary>
        public static void CleanStatic()
        {
            if (AllCityData != null)
            {
                foreach (var item in AllCityData)
                {
                    if (item != null)
                    {
                        item.CleanStaticLocal();
                    }
                    else
                    {
                        Debug.LogError("cityData is null why");
                    }
                }
                AllCityData.Clear();
            }
            else
            {
                Debug.LogError("AllCityData is null");
            }
            AllCityData = new List<CityData>();
        }
        /// <summary>
        /// Cleans each non-null shape in every array, then drops the arrays; minigridData and
        /// intersectingAreas are left as they are.
        /// </summary>
        private void CleanStaticLocal()
        {
            if (buildings != null)
            {
                foreach (var item in buildings)
                {
                    if (item != null)
                    {

                        item.CleanStaticLocal();
                    }
                }
            }
            if (models != null)
            {
                foreach (var item in models)
                {
                    if (item != null)
                    {
                        item.CleanStaticLocal();
                    }
                }
            }
            if (highways != null)
            {
                foreach (var item in highways)
                {
                    if (item != null)
                    {
                        item.CleanStaticLocal();

                    }
                }
            }
            if (constructionAreas != null)
            {
                foreach (var item in constructionAreas)
                {
                    if (item != null)
                    {

                        item.CleanStaticLocal();
                    }
                }
            }
            if (poi != null)
            {
                foreach (var item in poi)
                {
                    if (item != null)
                    {
                        item.CleanStaticLocal();

                    }
                }
            }
            if (trafficSummaryPoints != null)
            {
                foreach (var item in trafficSummaryPoints)
                {
                    if (item != null)
                    {
                        item.CleanStaticLocal();
                    }
                }
            }
            buildings = null;
            models = null;
            highways = null;
            constructionAreas = null;
            poi = null;
            trafficSummaryPoints = null;
        }
    }

    public class CityDataParser
    {
        /// <summary>
        /// Appends each tile's arrays in list order, so Distinct keeps the first occurrence, from
        /// the earliest tile, of a repeated shape. Traffic summary points are not deduplicated. The
        /// stopwatch only times the merge for the log.
        /// </summary>
        public static CityData merge(List<CityData> cityDataList)
        {
            var sw = new Stopwatch();
            sw.Start();
            List<OsmBuilding> allBuidings = new List<OsmBuilding>();
            List<FixedModel> allModels = new List<FixedModel>();
            List<OsmRoute> allHighways = new List<OsmRoute>();
            List<OsmPolygon> allConstruction = new List<OsmPolygon>();
            List<OsmPOI> allPoi = new List<OsmPOI>();
            List<TrafficSummary> trafficSummaries = new List<TrafficSummary>();


            for (int i = 0; i < cityDataList.Count; ++i)
            {
                allBuidings.AddNullableRange(cityDataList[i].buildings);
                allModels.AddNullableRange(cityDataList[i].models);
                allHighways.AddNullableRange(cityDataList[i].highways);

                allConstruction.AddNullableRange(cityDataList[i].constructionAreas);

                allPoi.AddNullableRange(cityDataList[i].poi);

                trafficSummaries.AddNullableRange(cityDataList[i].trafficSummaryPoints);

            }

            // Null unless every tile has a minigrid and all share one resolution.
            var mergedMinigridData = MergeMinigridData(cityDataList);

            // With this option on, only roads of roadClass 30 or less are kept, and the dev
            // config's path search distance is changed as a side effect.
            if (Config.instance.playerConfig.options.gameplay.removeMinorRoadsToggle)
            {
                Config.instance.devConfig.game.maxDistanceFromTargetToFindPath = 1.5f;
                allHighways = allHighways.Where(r => r.roadClass <= 30).ToList();
                UnityEngine.Debug.Log("Removing roads allHighways = allHighways.Where(r => r.roadClass <= 30).ToList();");
            }

            // Building this CityData registers it in the static list like any other instance.
            CityData cityData = new CityData
            {
                buildings = allBuidings.Distinct().ToArray(),
                models = allModels.Distinct().ToArray(),
                highways = allHighways.Distinct().ToArray(),
                minigridData = mergedMinigridData,
                constructionAreas = allConstruction.Distinct().ToArray(),
                poi = allPoi.Distinct().ToArray(),
                trafficSummaryPoints = trafficSummaries.ToArray()
            };
            sw.Stop();
            Debug.LogFormat("CityDataParser merge - {0} ms", sw.ElapsedMilliseconds);
            return cityData;
        }

        /// <summary>
        /// Any tile without a minigrid returns null at once. With an empty list the loop never
        /// runs, so min stays Int32.MaxValue and max stays Int32.MinValue. They then differ, and
        /// the method warns and returns null. Tiles with resolutions 16 and 32 likewise give min
        /// 16, max 32 and null.
        /// </summary>
        public static MinigridData MergeMinigridData(List<CityData> cityDataList)
        {
            int minResolution = Int32.MaxValue;
            int maxResolution = Int32.MinValue;

            foreach (var city in cityDataList)
            {
                if (city.minigridData == null)
                {
                    return null;
                }

                minResolution = Mathf.Min(minResolution, city.minigridData.resolution);
                maxResolution = Mathf.Max(maxResolution, city.minigridData.resolution);
            }
            if (minResolution != maxResolution)
            {
                Debug.LogWarningFormat(
                    "Minigrid tiles does not match in size (min:{0}, max:{1})",
                    minResolution, maxResolution
                );
                return null;
            }

            // Each grid is merged separately, so one of the three may come back null while the
            // others are filled.
            double[][] fireFuel = MergeArrays(cityDataList, (c) => c.minigridData.fireFuel);
            double[][] initialEnergy = MergeArrays(cityDataList, (c) => c.minigridData.fireInitEnergy);
            int[][] hasWater = MergeArrays(cityDataList, (c) => c.minigridData.hasWater);

            MinigridData outputGrid = new MinigridData();
            outputGrid.resolution = minResolution;
            outputGrid.fireFuel = fireFuel;
            outputGrid.fireInitEnergy = initialEnergy;
            outputGrid.hasWater = hasWater;
            return outputGrid;
        }

        /// <summary>
        /// Pastes every tile's grid into one rectangle whose tile size is taken from the first
        /// tile: chunkSize rows by chunkWidth columns. The output has (maxLocalY + 1) × chunkSize
        /// rows and (maxLocalX + 1) × chunkWidth columns.
        /// </summary>
        private static T[][] MergeArrays<T>(List<CityData> cityDataList, Func<CityData, T[][]> arrayProvider)
        {
            // At least one tile exists here, because MergeMinigridData returns null for an empty
            // list before calling this.
            T[][] initArray = arrayProvider(cityDataList[0]);
            if (initArray == null)
            {
                Debug.LogWarning("Cannot merge null init array - aborting");
                return null;
            }

            int chunkSize = initArray.Length;
            int chunkWidth = initArray[0].Length;

            // determine dimensions of merged array
            int width = 0, height = 0;
            foreach (var cityData in cityDataList)
            {
                width = Math.Max(cityData.localX, width);
                height = Math.Max(cityData.localY, height);
            }

            // With 4×4 tiles and positions up to localX 1 and localY 2, this is 12 rows by 8
            // columns; cells that no tile covers keep default(T).
            T[,] outputArray = new T[(height + 1) * chunkSize, (width + 1) * chunkWidth];
            foreach (var cityData in cityDataList)
            {
                T[][] sourceArr = arrayProvider(cityData);
                // A single tile lacking this grid discards the whole merged grid.
                if (sourceArr == null)
                {
                    Debug.LogWarning("Cannot merge null array - aborting");
                    return null;
                }
                for (int x = 0; x < sourceArr.Length; x++)
                {
                    for (int y = 0; y < sourceArr[x].Length; y++)
                    {
                        // Tile cell [x][y] lands at row localY × chunkSize + x and column localX ×
                        // chunkWidth + y, e.g. cell [1][3] of tile (1,2) with 4×4 tiles goes to
                        // [9,7].
                        outputArray[cityData.localY * chunkSize + x, cityData.localX * chunkWidth + y] = sourceArr[x][y];
                    }
                }
            }
            // Returned in the jagged form that the MinigridData fields use.
            return outputArray.ToJaggedArray();
        }
    }
}
