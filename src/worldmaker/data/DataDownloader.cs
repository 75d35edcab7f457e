/*
 * Downloads one map tile in a coroutine, throttled by a shared count of running requests, and
 * caches the returned bytes on disk. DownloadDataQueued waits in 0.1 s steps until a slot is free.
 * It repeats the download until it yields text with a PASS code, then hands the response to the
 * callback and writes it to the cache. Request parameters and the cached-request path for a tile
 * come from CityTileMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.collections;
using com.drarezo.utilities.extensions;
using UnityEngine.Networking;

namespace com.drarezo.worldmaker.data
{
    public class DataDownloader: MapDownloader
    {

        /// <summary>
        /// Picks the cache file extension: "bytes" for MessagePack, "json" otherwise.
        /// </summary>
        private DataLoader.DataFormat format;

        /// <summary>
        /// A single WaitForSeconds is reused for every pause instead of allocating one each time.
        /// </summary>
        private UnityEngine.WaitForSeconds w8ForMoment = new UnityEngine.WaitForSeconds(0.1f);
        public DataDownloader(DataLoader.DataFormat format)
        {
            this.format = format;
        }

        public override IEnumerator DownloadDataQueued(GeoTile tile, Action<WebServiceManagerRoutines.Response> action)
        {
            // waiting for another requests to be completed
            while(RunningRequests >= Config.instance.devConfig.webService.maxDataConcurrentRequests)
            {
    
                yield return w8ForMoment;
            }
            RunningRequests++;
            // Response object holds any downloaded bytes
            var response = new WebServiceManagerRoutines.Response();
            // Retries with no limit, pausing 0.1 s between attempts; the slot stays counted the
            // whole time.
            do
            {
                yield return DownloadData(tile, response, false);
                yield return w8ForMoment;
            }
            while (string.IsNullOrEmpty(response.request.downloadHandler.text) || response.code != WebServiceManager.ResponseCode.PASS);

            // The slot is freed before the callback runs, so other waiting coroutines see it free
            // on their next check.
            RunningRequests--;
            action(response);

            CacheResponse(tile, response);
        }

        protected override void CacheResponse(GeoTile geoTile, WebServiceManagerRoutines.Response response)
        {
            if (String.IsNullOrEmpty(response.request.downloadHandler.text))
            {
                return;
            }

            string cacheLocation = format == DataLoader.DataFormat.MSGPACK ? "bytes" : "json";
            // Uses the path pattern of DataLoader.FilePathDisk, so FromDiskBytes finds the file
            // later; the raw bytes are written, not the text.
            File.WriteAllBytes(string.Format("{0}/Maps/{1}_v{2}.{3}", UnityEngine.Application.persistentDataPath, geoTile.ToString(), Vars.MAPS_VERSION, cacheLocation), response.request.downloadHandler.data);
        }

        protected override string GetRequestParams(GeoTile geoTile)
        {
            return CityTileMap.RequestForTile(geoTile);
        }

        protected override string GetRequestDir(GeoTile geoTile)
        {
            return CityTileMap.RequestForCachedTile(geoTile);
        }
    }
}
