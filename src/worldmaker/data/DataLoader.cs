using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using  com.drarezo.operator112.util;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;



namespace com.drarezo.worldmaker.data
{
    /// <summary>
    /// Helper class for loading and unpacking byte data
    ///
    /// Initially designed as part of CityTileMap (initial version)
    /// </summary>
    public abstract class DataLoader
    {
        /// <summary>
        /// The format chooses the file extension: JSON gives json and MSGPACK gives bytes.
        /// </summary>
        public enum DataFormat { JSON, MSGPACK};

        /// <summary>
        /// Declared public so it can be referenced from CityTileMap.QuittingApp
        /// Would ideally move it into something like DataDownloaderAsync but it
        /// is failing when trying to access Unity's GameObject on DataLost initialisation
        /// </summary>
        public static readonly string persistentDataPath = UnityEngine.Application.persistentDataPath;
        public static readonly string streamingAssetsPath = UnityEngine.Application.streamingAssetsPath;

        protected readonly int gridSpanW, gridSpanH;
        protected readonly GeoTile topLeftTile;
        protected readonly int zoom;
        protected DataFormat format;

        // "readonly" limits it to being created in the costructor
        protected readonly GeoTiling geoTiling = new GeoTiling();

        public DataLoader(CityTileMap cityTileMap, GeoTile topLeftTile, DataLoader.DataFormat format)
        {
            this.topLeftTile = topLeftTile;
            this.gridSpanW = cityTileMap.gridSpanW;
            this.gridSpanH = cityTileMap.gridSpanH;
            zoom = CityTileMap.ZOOM;
            this.format = format;
        }

        public abstract IEnumerator Load(CityTileMap.LoadedData<CityData> loadedData);
        
        /// <summary>
        /// Counts built-in lookups. With GC enabled in the config, every Nth lookup forces a
        /// collection; a zero N throws DivideByZeroException.
        /// </summary>
        private static int countFromBuiltinBytes = 0; 

        /*
         * GeoTile geoTile - Tile to get path to data from
         * string ext - data format extencion (json, zip, csv etc.)
         */
        public static string FilePathDisk(GeoTile geoTile, string ext) {
            // ex. /Users/USER/Library/Application Support/DefaultCompany/worldmaker_online/Maps/18_149625_88673_146_179_v1.17.94_crispval.zip
            var persistentFilePath = string.Format("{0}/Maps/{1}_v{2}.{3}", persistentDataPath, geoTile.ToString(), Vars.MAPS_VERSION, ext);
            return persistentFilePath;
        }

        public static string FilePathBuiltin(GeoTile geoTile, string ext)
        {
            // ex. / Users / USER / Library / Application Support / DefaultCompany / worldmaker_online / Maps/9_2338_1380_70_107_v1.17.71.json
            string builtinFilePath = string.Format("{0}/BuiltinMaps/{1}_v{2}.{3}", streamingAssetsPath, geoTile.ToString(), Vars.MAPS_VERSION, ext);
            return builtinFilePath;
        }

        /// <summary>
        /// Only load from disk cache. Does not handle web request for missing chunks.
        /// </summary>
        /// <param name="geoTile"> The tile that should be loaded </param>
        /// <returns> File bytes </returns>
        protected byte[] FromDiskBytes(GeoTile geoTile)
        {
            // With skipCache set, the disk cache is never read, but other code can still write to
            // it.
            if (Config.instance.devConfig.webService.skipCache)
            {
                return null;
            }

            // Try to load from local cache on disk
            string filePath = FilePathDisk(geoTile, ExtForFormat(format));
               
            if (File.Exists(filePath))
            {
                if(!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
                {             UnityEngine.Debug.Log(string.Format("Tile data loaded from local file: {0}", filePath));

                }
                return File.ReadAllBytes(filePath);
            }
            return null;
        }

        /// <summary>
        /// Only load from builtin cache. Does not handle web request for missing chunks.
        /// </summary>
        /// <param name="geoTile"> The tile that should be loaded </param>
        /// <returns> File bytes </returns>
        protected byte[] FromBuiltinBytes(GeoTile geoTile)
        {
            if (Config.instance.devConfig.webService.skipBuiltin)
            {
                return null;
            }
            // The counter goes up even when the file is missing, so the GC interval counts
            // attempts rather than files read.
            countFromBuiltinBytes++;
            // Try to load from builtin files
            string filePath = FilePathBuiltin(geoTile, ExtForFormat(format));

            if (File.Exists(filePath))
            {
                if (Config.instance.devConfig.optimizationConfig.gcCollectInvokeAfterDowloadTile)
                {
                    if(countFromBuiltinBytes% Config.instance.devConfig.optimizationConfig.countAfterGcCollectDowloadTile == 0)
                    {
                        System.GC.Collect();
                    }
                    
                }
                return File.ReadAllBytes(filePath);
            }
            return null;
        }

        private string ExtForFormat(DataFormat fmt)
        {
            switch (fmt){
            case DataFormat.JSON:
                return "json";
            case DataFormat.MSGPACK:
                return "bytes";
            default:
                throw new System.Exception(string.Format("Unknown format {0}", fmt));
            }
        }
    }
}
