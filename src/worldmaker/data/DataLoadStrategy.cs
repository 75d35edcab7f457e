/*
 * Parses city tile bytes into CityData for a loader that walks a grid of tiles, reports loading
 * progress, and at the end builds the shared LoadedData result. The loader calls OnLoadingStart
 * first, then ProcessData once per tile while watching LoadedTiles to know when the grid is
 * complete, and then OnLoadingEnd, which fills LoadedData with timings, the tile list and the
 * merged data. The class also builds each tile's disk, builtin and workshop file paths and its
 * request URLs, with the file extension taken from the data format.
 */
using System;
using System.Diagnostics;
using System.IO;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.builder;
using LocalizationEditor;
using MessagePack;
using UnityEngine;
using LoadingProgress = com.drarezo.utilities.SceneLoader.LoadingProgress;

namespace com.drarezo.worldmaker.data
{
    public class DataLoadStrategy: ILoadingDataStrategy
    {
        private DataLoader.DataFormat format;
        /// <summary>
        /// Tiles are kept in the order they arrive, which can differ from grid order when some
        /// tiles are downloaded. Each tile's grid position is carried in its localX and localY.
        /// </summary>
        private LockedList<CityData> cityDataList = new LockedList<CityData>();
        private CityTileMap.LoadedData<CityData> loadedData;
        private Stopwatch watch;

        public DataLoadStrategy(DataLoader.DataFormat format, CityTileMap.LoadedData<CityData> loadedData)
        {
            this.format = format;
            this.loadedData = loadedData;
        }
        
        /// <summary>
        /// The loader compares this count with the grid size to decide when every tile has arrived.
        /// </summary>
        public int LoadedTiles => cityDataList.Count();
        
        public void ProcessData(byte[] data, int i, int j, bool download, int total)
        {
            CityData cityData = null;
            switch (format)
            {
                case DataLoader.DataFormat.JSON:
                    cityData = Serializer.ParseJsonFast<CityData>(data);
                    break;
                case DataLoader.DataFormat.MSGPACK:
                    cityData = MessagePackSerializer.Deserialize<CityData>(data);
                    break;
            }
            
            cityData.localX = i;
            cityData.localY = j;
            cityDataList.Add(cityData);
            
            // Maps tile progress into the 20 to 50 percent band of the loading bar. With 6 tiles
            // in total and 3 loaded, 20 + 0.5 * 30 gives 35.
            int percent =  (int)(20 + (cityDataList.Count() * 1f / total) * 30f);
            
            if (download)
            {
                LoadingProgress.SetProgress(LEManager.Get("text.descriptions.downloading_data_tile") +" [" + cityDataList.Count() + "/" + total + "]", percent);
            }
            else
            {

                // Local loads show either the loading or the reloading text, depending on the
                // static flag that DataLoaderAsync clears when a run finishes.
                var textToLoading = LEManager.Get(!DataLoaderAsync.IsReloading ? "text.descriptions.loading" : "text.descriptions.reloading");
                var message = LEManager.GetFormat("text.descriptions.loading_data_tile", textToLoading) + 
                              " [" + cityDataList.Count() + "/" + total + "]";
                LoadingProgress.SetProgress( message, percent);
            }
        }

        public void OnLoadingStart()
        {
            watch = Stopwatch.StartNew();
        }
        
        public void OnLoadingEnd(bool tilesFromDisk, bool tilesFromServer, GeoTile topLeft, GeoTile bottomRightPlusTile)
        {

            // loadMs covers the time from OnLoadingStart to here, so OnLoadingStart must have run
            // first or watch is still null.
            watch.Stop();
            loadedData.loadMs = watch.ElapsedMilliseconds;
            // The two flags give four labels: disk only gives fromDisk, both give
            // fromDiskAndServer, and neither gives nothingWasLoaded.
            loadedData.analyticsLabel = !tilesFromDisk ? (!tilesFromServer ? "nothingWasLoaded" : "fromServer") : (!tilesFromServer ? "fromDisk" : "fromDiskAndServer");
            UnityEngine.Debug.Log(loadedData.analyticsLabel + " " + loadedData.loadMs);

            loadedData.list = this.cityDataList.ToList();
            // The stopwatch restarts from zero so that mergeMs measures only the merge below.
            watch.Reset();
            watch.Start();

            loadedData.merged = CityDataParser.merge(loadedData.list);
            watch.Stop();
            loadedData.mergeMs = watch.ElapsedMilliseconds;
            
            // This works on the merged data, so it must come after the merge.
            Ways.MarkBoundaryHighways(topLeft, bottomRightPlusTile, loadedData.merged);
        }
        
        public void CacheResponse(GeoTile geoTile, byte[] result)
        {
            File.WriteAllBytes(FilePathDisk(geoTile),result);
        }

        public string GenerateRequestURL(GeoTile geoTile)
        {
            return CityTileMap.RequestForTile(geoTile);
        }
        
        public string CacheRequestURL(GeoTile geoTile)
        {
            return CityTileMap.RequestForCachedTile(geoTile);
        }
        
        public string FilePathDisk(GeoTile geoTile)
        {
            // Produces <persistentDataPath>/Maps/<tile>_v<MAPS_VERSION>.<ext>, so files saved
            // under a different MAPS_VERSION or format never match.
            return String.Format("{0}/Maps/{1}_v{2}.{3}", DataLoaderAsync.persistentDataPath, geoTile.ToString(), Vars.MAPS_VERSION, ExtForFormat());
        }
        
        public string FilePathBuiltin(GeoTile geoTile)
        {
            return String.Format("{0}/BuiltinMaps/{1}_v{2}.{3}", DataLoaderAsync.streamingAssetsPath, geoTile.ToString(), Vars.MAPS_VERSION, ExtForFormat());
        }
        
        /// <summary>
        /// JSON maps to json and MSGPACK maps to bytes. Any other format throws, which makes all
        /// three file path builders throw for it.
        /// </summary>
        private String ExtForFormat()
        {
            switch (format)
            {
                case DataLoader.DataFormat.JSON:
                    return "json";
                case DataLoader.DataFormat.MSGPACK:
                    return "bytes";
                default:
                    throw new Exception(string.Format("Unknown format {0}", format));
            }
        }

        public string FilePathWorkshop(GeoTile geoTile, DirectoryInfo dir)
        {
            return String.Format("{0}/{1}_v{2}.{3}", dir, geoTile.ToString(),
                Vars.MAPS_VERSION, ExtForFormat());
        }
    }
}
