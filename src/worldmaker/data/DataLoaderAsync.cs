/*
 * Loads a rectangular grid of map tiles on a background thread while a Unity coroutine waits for
 * it to finish. Each tile's bytes go to an ILoadingDataStrategy, which parses them, stores them
 * and finishes the result. For each tile the worker tries the local cache, then builtin assets,
 * then workshop mod folders, and queues a server download for any tile found in none of them. It
 * then polls the downloader until the strategy reports every tile loaded, and calls OnLoadingEnd.
 * Errors on the thread are stored and rethrown by Load after the thread ends, so callers see them
 * on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.workshop.mods;
using com.drarezo.worldmaker.builder;
using MessagePack;
using UnityEngine;
using Object = System.Object;

namespace com.drarezo.worldmaker.data
{
    public class DataLoaderAsync
    {
        /// <summary>
        /// These are read once into statics, so the worker thread and the strategies build paths
        /// from plain strings instead of calling Application off the main thread.
        /// </summary>
        public static readonly string persistentDataPath = Application.persistentDataPath;
        public static readonly string streamingAssetsPath = Application.streamingAssetsPath;
        /// <summary>
        /// Shared by all loader instances and increased on every builtin lookup, whether or not the
        /// file exists. It paces the optional GC.Collect below.
        /// </summary>
        private static int countFromBuiltinBytes = 0;
        
        /// <summary>
        /// Chooses between the loading and reloading texts in DataLoadStrategy. It is set back to
        /// false only when a run completes every tile.
        /// </summary>
        public static bool IsReloading = false;

        protected readonly int gridSpanW;
        protected readonly int gridSpanH;
        protected readonly GeoTile topLeftTile;
        protected readonly int zoom;
        protected readonly GeoTiling geoTiling = new GeoTiling();
        protected DataLoader.DataFormat format;

        private ILoadingDataStrategy loadingStrategy;
        
        /// <summary>
        /// Stays false when a run ends early through END_THREADS or through an exception.
        /// </summary>
        public bool IsDone { get; private set; }
        private Exception exception;

        public DataLoaderAsync(CityTileMap cityTileMap, GeoTile topLeftTile, 
            DataLoader.DataFormat format, ILoadingDataStrategy loadingStrategy)
        {
            this.loadingStrategy = loadingStrategy;
            this.topLeftTile = topLeftTile;
            gridSpanW = cityTileMap.gridSpanW;
            gridSpanH = cityTileMap.gridSpanH;
            zoom = CityTileMap.ZOOM;
            this.format = format;
        }
        
        /// <summary>
        /// Checks the worker every 0.1 seconds instead of blocking, so frames keep running. Once
        /// the thread ends, any stored exception is logged and rethrown here.
        /// </summary>
        public IEnumerator Load()
        {
            var thread = new Thread(GenerateMapThread);
            thread.Start();

            var wait = new WaitForSeconds(0.1f);
            while (thread.IsAlive)
            {
                yield return wait;
            }   
            
            if (exception != null)
            {
                Debug.LogException(exception);
                // A stack overflow is replaced by a plain Exception with a fixed message. The
                // original has already been logged above.
                if (exception is StackOverflowException)
                {
                    throw new Exception("My Stack overflow DataLoaderAsync");
                }

                throw exception;
            }
        }

        /// <summary>
        /// Runs on the worker thread and ignores obj. Tiles are visited row by row, with j for the
        /// row and i for the column, so tile (i, j) sits at (startX + i, startY + j).
        /// </summary>
        public void GenerateMapThread(object obj)
        {
            try
            {
                loadingStrategy.OnLoadingStart();
                
                long startX = (long)topLeftTile.tx;
                long startY = (long)topLeftTile.ty;

                bool tilesFromDisk = false;
                bool tilesFromServer = false;

                DataDownloaderAsync mapDownloader = new DataDownloaderAsync(persistentDataPath);
                List<DirectoryInfo> workshopMaps = ModsLoader.GetModsOfType(ModType.MAPS);

                // The corner one tile past the grid. Note that X is offset by gridSpanW and Y by
                // gridSpanH; with a 3 wide by 2 high grid at (100, 200) this gives (103, 202).
                GeoTile bottomRightPlusTile = geoTiling.tileForXY(startX + gridSpanW, startY + gridSpanH, zoom);

                for (int j = 0; j < gridSpanH; j++)
                for (int i = 0; i < gridSpanW; i++)
                {
                    // Returning here skips OnLoadingEnd and never sets IsDone, so an aborted run
                    // never reports completion.
                    if (CityTileMap.END_THREADS)
                    {
                        return;
                    }

                    GeoTile tmpTile = geoTiling.tileForXY(startX + i, startY + j, zoom);
                    
                    // Sources are tried in the order disk, builtin, workshop, and the first
                    // non-empty result is used.
                    byte[] data = FromDiskBytes(tmpTile);
                    if(data.IsNullOrEmpty())
                        data = FromBuiltinBytes(tmpTile);
                    if(data.IsNullOrEmpty())
                        data = FromWorkshopBytes(tmpTile, workshopMaps);
                    
                    if (data.IsNullOrEmpty())
                    {
                        tilesFromServer = true;
                                         
                        // Copies are needed because the delegate runs later, and by then the
                        // shared loop variables i and j hold later values.
                        int iTmp = i;
                        int jTmp = j;
                        mapDownloader.AddRequestToQueue(tmpTile, delegate(byte[] action) 
                        {

                            // Downloaded tiles report progress as downloads. The total is the
                            // whole grid, for example 6 for a 3 by 2 grid.
                            loadingStrategy.ProcessData(action, iTmp, jTmp, true, gridSpanH * gridSpanW);

                        }, loadingStrategy); 
                    }
                    else
                    {
                        // This flag is set before parsing, so a local file that fails to parse
                        // still counts as loaded from disk, even though that tile is then fetched
                        // from the server.
                        tilesFromDisk = true;
                        try
                        {
                            loadingStrategy.ProcessData(data, i, j, false, gridSpanH * gridSpanW);
                        }
                        catch (Exception e)
                        {
                            // A local file that cannot be parsed does not stop the load. The tile
                            // is queued for a server download instead.
                            Debug.LogWarning("Exception when trying to process data " + i + " " + j + " - " + e.Message);
                            int iTmp = i;
                            int jTmp = j;
                            mapDownloader.AddRequestToQueue(tmpTile, delegate(byte[] action) 
                            {
                                 loadingStrategy.ProcessData(action, iTmp, jTmp, true, gridSpanH * gridSpanW);
                            }, loadingStrategy); 
                        }
                    }
                } //end for


                // Each pass gives queued downloads a chance to run through TryToRunRequest. Their
                // callbacks call ProcessData, which raises LoadedTiles, and the loop ends when
                // that count reaches the grid size.
                while (loadingStrategy.LoadedTiles < gridSpanH * gridSpanW)
                {
                    Thread.Sleep(100);
                    if (CityTileMap.END_THREADS)
                    {
                        return;
                    }
                    mapDownloader.TryToRunRequest();
                }

                loadingStrategy.OnLoadingEnd(tilesFromDisk, tilesFromServer, topLeftTile, bottomRightPlusTile);

                IsReloading = false;
                IsDone = true;
            }
            catch (Exception e)
            {
                // Stored so that Load can rethrow it on the main thread. IsDone stays false.
                exception = e;
            }

        }
        
        protected byte[] FromDiskBytes(GeoTile geoTile)
        {
            // A dev setting can bypass the local cache, which sends every tile on to the next
            // source.
            if (Config.instance.devConfig.webService.skipCache)
            {
                return null;
            }
            
            var filePath = loadingStrategy.FilePathDisk(geoTile);
            {
                if (File.Exists(filePath))
                {
                    if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
                    {
                        Debug.LogFormat("Tile data loaded from local file: {0}", filePath);
                    }
                    return File.ReadAllBytes(filePath);
                }
            }

            return null;
        }
        
        protected byte[] FromBuiltinBytes(GeoTile geoTile)
        {
            if (Config.instance.devConfig.webService.skipBuiltin)
            {
                return null;
            }
            
            // The counter is increased before the existence check, so lookups for missing files
            // also advance the GC pacing.
            countFromBuiltinBytes++;

            var filePath = loadingStrategy.FilePathBuiltin(geoTile);
            
            {
                if (File.Exists(filePath))
                {
                    // With the option on and a count setting of 10, a collection runs on the 10th,
                    // 20th and later calls, but only when that call finds a file.
                    if (Config.instance.devConfig.optimizationConfig.gcCollectInvokeAfterDowloadTile && 
                        countFromBuiltinBytes % Config.instance.devConfig.optimizationConfig.countAfterGcCollectDowloadTile == 0)
                    {
                        GC.Collect();
                    }
                    
                    return File.ReadAllBytes(filePath);
                }
            }

            return null;
        }
        
        protected byte[] FromWorkshopBytes(GeoTile geoTile, List<DirectoryInfo> workshopMaps)
        {
            // A null or empty mod list means there is no workshop source.
            if (workshopMaps.IsNullOrEmpty())
            {
                return null;
            }
            
            // Mod folders are searched in list order, and the first one that holds the tile file
            // is used.
            for (int i = 0; i < workshopMaps.Count; i++)
            {
                var workshopMap = workshopMaps[i];

                var filePath = loadingStrategy.FilePathWorkshop(geoTile, workshopMap);
                
                if (File.Exists(filePath))
                {
                    if (!Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
                    {
                        Debug.LogFormat("Tile data loaded from workshop file: {0}", filePath);
                    }
                    return File.ReadAllBytes(filePath);
                }
            }

            return null;
        }
    }
}
