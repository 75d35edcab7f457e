/*
 * Lets the tile grid loader handle water tiles through the loading strategy interface. Every tile
 * is deserialized from MessagePack into a WaterData list, and when loading ends the list is turned
 * into one WaterArea that is handed to the callback given at construction. Grid positions are not
 * stored, and the LoadedData it fills stays inside this object. The class also supplies the
 * water-specific request URLs and file names.
 */
using System;
using System.Diagnostics;
using System.IO;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.geo;
using com.drarezo.worldmaker.builder;
using MessagePack;
using UnityEngine;
using LoadingProgress = com.drarezo.utilities.SceneLoader.LoadingProgress;

namespace com.drarezo.worldmaker.data
{
    public class WaterLoadStrategy: ILoadingDataStrategy
    {
        private LockedList<WaterData> waterDataList = new LockedList<WaterData>();
        private CityTileMap.LoadedData<WaterData> loadedData = new CityTileMap.LoadedData<WaterData>();

        private Stopwatch watch;
        private Action<WaterArea> actionOnEnd;
        private bool hadWaterPreviously;

        public WaterLoadStrategy(Action<WaterArea> actionOnEnd, bool hadWaterPreviously)
        {
            this.actionOnEnd = actionOnEnd;
            this.hadWaterPreviously = hadWaterPreviously;
        }

        public int LoadedTiles => waterDataList.Count();

        public void ProcessData(byte[] data, int i, int j, bool download, int total)
        {
            // Water tiles are always read as MessagePack. i and j are ignored, so the tiles carry
            // no grid position.
            WaterData cityData = MessagePack.MessagePackSerializer.Deserialize<WaterData>(data);
            waterDataList.Add(cityData);
            // Download text replaces the current message only when the bar is already past 50
            // percent, the top of the band DataLoadStrategy uses.
            if (download && LoadingProgress.Percent > 50f)
            {
                LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.downloading_water_tile") + " [" + waterDataList.Count() + "/" + total + "]");
            }
        }
        
        public void OnLoadingStart()
        {
            // Must run before OnLoadingEnd, which stops this stopwatch.
            watch = Stopwatch.StartNew();;
        }

        public void OnLoadingEnd(bool tilesFromDisk, bool tilesFromServer,  GeoTile topLeft, GeoTile bottomRightPlusTile)
        {
            watch.Stop();
            loadedData.loadMs = watch.ElapsedMilliseconds;
            // Uses the same four labels as the city data, each with a Water suffix.
            loadedData.analyticsLabel = !tilesFromDisk ? (!tilesFromServer ? "nothingWasLoadedWater" : "fromServerWater") : (!tilesFromServer ? "fromDiskWater" : "fromDiskAndServerWater");
            UnityEngine.Debug.Log(loadedData.analyticsLabel + " " + loadedData.loadMs);
            LoadingProgress.SetProgress(LocalizationEditor.LEManager.Get("text.descriptions.processing_water_tile"));
            
            GeneratePolygons(topLeft);
        }

        private void GeneratePolygons(GeoTile topLeft)
        {
            // The mapper is anchored at the top-left tile's mx and its negated my.
            var mapper = new WebMercatorMapper(-topLeft.my, topLeft.mx, 14, 4f);
            WaterArea waterArea = null;
            try
            {
                waterArea = new WaterArea(waterDataList.ToList(), mapper, hadWaterPreviously);
            }
            catch (Exception e)
            {
                // A failed WaterArea build is only logged, so actionOnEnd then receives null and
                // must handle it.
                UnityEngine.Debug.LogError(e.Message + e.StackTrace);
            }
            actionOnEnd.Invoke(waterArea);
        }

        public void CacheResponse(GeoTile geoTile, byte[] result)
        {
            File.WriteAllBytes(FilePathDisk(geoTile),result);
        }
        
        public string GenerateRequestURL(GeoTile geoTile)
        {
            // For tx 8000, ty 5000 and zoom 14 this gives WaterTile?tx=8000&ty=5000&zoom=14.
            return string.Format("WaterTile?tx={0}&ty={1}&zoom={2}", geoTile.tx, geoTile.ty, geoTile.zoom);
        }

        public string CacheRequestURL(GeoTile geoTile)
        {
            // The same tile maps to water/8000-5000-14.bytes.
            return string.Format("water/{0}-{1}-{2}.bytes", geoTile.tx, geoTile.ty, geoTile.zoom);
        }
        
        public string FilePathDisk(GeoTile geoTile)
        {
            // Local cache names use WATER_VERSION, while the builtin and workshop names below use
            // MAPS_VERSION.
            return String.Format("{0}/Maps/water_{1}_v{2}.bytes", DataLoaderAsync.persistentDataPath, geoTile.ToString(), Vars.WATER_VERSION);
        }

        public string FilePathBuiltin(GeoTile geoTile)
        {
            return String.Format("{0}/BuiltinMaps/Water/water_{1}_v{2}.bytes", DataLoaderAsync.streamingAssetsPath, geoTile.ToString(), Vars.MAPS_VERSION);
        }

        public string FilePathWorkshop(GeoTile geoTile, DirectoryInfo dir)
        {
            return String.Format("{0}/water_{1}_v{2}.bytes", dir, geoTile.ToString(),
                Vars.MAPS_VERSION);
        }
    }
}
