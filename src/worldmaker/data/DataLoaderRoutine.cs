/*
 * Loads the same tile grid as DataLoaderAsync, but entirely as a coroutine on the main thread,
 * parsing tiles directly into a local list without a strategy. Tiles come from the local cache or
 * builtin assets; workshop folders are not checked. Missing tiles are downloaded by coroutines
 * started on the CityTileMap, and a counter of outstanding downloads keeps the coroutine waiting
 * until they finish. Results, timings and the merged data are then written into the LoadedData
 * passed to Load.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.worldmaker.builder;
using MessagePack;

namespace com.drarezo.worldmaker.data
{
    using UnityEngine;

    public class DataLoaderRoutine : DataLoader
    {
        /// <summary>
        /// Kept so the download coroutines can be started on it with StartCoroutine.
        /// </summary>
        private CityTileMap cityTileMap;

        public DataLoaderRoutine(CityTileMap cityTileMap, GeoTile topLeftTile,
            DataFormat format) : base(cityTileMap, topLeftTile, format)
        {
            this.cityTileMap = cityTileMap;
        }

        public override IEnumerator Load(CityTileMap.LoadedData<CityData> loadedData)
        {
            var watch = Stopwatch.StartNew();

            long startX = (long)topLeftTile.tx;
            long startY = (long)topLeftTile.ty;

            List<CityData> cityDataList = new List<CityData>();
            bool tilesFromDisk = false;
            bool tilesFromServer = false;
            DataDownloader mapDownloader = new DataDownloader(format);

            int coroutinesCount = 0;

            // Same corner calculation as in DataLoaderAsync, with X offset by gridSpanW and Y by
            // gridSpanH.
            GeoTile bottomRightPlusTile = geoTiling.tileForXY(startX + gridSpanW, startY + gridSpanH, zoom);

            for (int j = 0; j < gridSpanH; j++)
            for (int i = 0; i < gridSpanW; i++)
            {
                GeoTile tmpTile = geoTiling.tileForXY(startX + i, startY + j, zoom);
                byte[] data = FromDiskBytes(tmpTile);
                if(data.IsNullOrEmpty())
                    data = FromBuiltinBytes(tmpTile);
                
                if (data.IsNullOrEmpty())
                {
                    tilesFromServer = true;
                    // Raised before the download starts and lowered in its callback, so the wait
                    // loop below knows how many downloads are still outstanding.
                    coroutinesCount++;
                    int iTmp = i;
                    int jTmp = j;
                    cityTileMap.StartCoroutine(mapDownloader.DownloadDataQueued(tmpTile, delegate(WebServiceManagerRoutines.Response action)
                    {
                        // A null response leaves the counter unchanged and adds no tile.
                        if (action!=null)
                        {
                            coroutinesCount--;
                            ProcessData(action.request.downloadHandler.data, iTmp, jTmp, cityDataList);
                        }
                    })); 
                }
                else
                {

                    tilesFromDisk = true;
                    // Parse errors are not caught here, so a bad local file ends the coroutine
                    // instead of falling back to a download.
                    ProcessData(data, i, j, cityDataList);
                    
                    // Yields one frame after each local tile, which spreads the parsing of a large
                    // grid over several frames.
                    yield return null;
                }
            }



            // Download callbacks add their tiles to cityDataList, so merging must wait until this
            // count reaches zero.
            while (coroutinesCount > 0)
            {
                yield return null;
            }

            var label = !tilesFromDisk
                ? (!tilesFromServer ? "nothingWasLoaded" : "fromServer")
                : (!tilesFromServer ? "fromDisk" : "fromDiskAndServer");

            watch.Stop();
            // loadMs includes the frames spent yielding and waiting for downloads.
            loadedData.loadMs = watch.ElapsedMilliseconds;
            loadedData.analyticsLabel = !tilesFromDisk ? (!tilesFromServer ? "nothingWasLoaded" : "fromServer") : (!tilesFromServer ? "fromDisk" : "fromDiskAndServer");
            UnityEngine.Debug.Log(loadedData.analyticsLabel + " " + loadedData.loadMs);

            // The list is in the order tiles were processed. Grid positions are carried in localX
            // and localY.
            loadedData.list = cityDataList;
            watch.Reset();
            watch.Start();

            loadedData.merged = CityDataParser.merge(cityDataList);
            watch.Stop();
            loadedData.mergeMs = watch.ElapsedMilliseconds;
            Ways.MarkBoundaryHighways(topLeftTile, bottomRightPlusTile, loadedData.merged);
        }

        /// <summary>
        /// A format other than JSON or MSGPACK adds no tile to the list.
        /// </summary>
        private void ProcessData(byte[] data, int i, int j, List<CityData> cityDataList)
        {
            switch (this.format)
            {
                case DataFormat.JSON:
                    this.ProcessJson(data, i, j, cityDataList);
                    break;
                case DataFormat.MSGPACK:
                    this.ProcessMsgPack(data, i, j, cityDataList);
                    break;
            }
        }

        private void ProcessJson(byte[] data, int i, int j, List<CityData> cityDataList)
        {
            // The bytes are decoded as UTF-8 and parsed with ParseObjectGraph. DataLoadStrategy
            // instead parses the raw bytes with ParseJsonFast.
            string msg = Encoding.UTF8.GetString(data, 0, data.Length);
            CityData cityData = Serializer.ParseObjectGraph<CityData>(msg);
            cityData.localX = i;
            cityData.localY = j;
            cityDataList.Add(cityData);
        }

        private void ProcessMsgPack(byte[] msg, int i, int j, List<CityData> cityDataList)
        {
            CityData cityData = MessagePackSerializer.Deserialize<CityData>(msg);
            cityData.localX = i;
            cityData.localY = j;
            cityDataList.Add(cityData);
        }
    }
}
