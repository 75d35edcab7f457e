/*
 * Runs tile downloads through WebServiceManagerAsync with a cap on concurrent requests and retries
 * failed ones after a random backoff. Requests wait in a locked queue, and TryToRunRequest moves
 * at most one per call into the running list and starts it. RequestResponse, called back with the
 * request id, removes the request from that list. It then either delivers the bytes and starts the
 * next request, or re-queues the request with a higher error count. A stopwatch since the last
 * success marks the download as failed once failures continue past fifteen minutes.
 */
using System;
using System.Collections.Generic;
using com.drarezo.utilities.collections;
using com.drarezo.operator112.webservices;
using  com.drarezo.utilities.extensions;
using UnityEngine;
using com.drarezo.operator112.util;
using System.Threading;
using com.drarezo.utilities;
namespace com.drarezo.worldmaker.data
{
    public class DataDownloaderAsync
    {
        /// <summary>
        /// RequestResponse matches ids with ==, which compares references for this class, so the
        /// callback must pass back the same instance it was given.
        /// </summary>
        public class RequestId
        {
            public int id;
            public DateTime time;

            public RequestId(int id)
            {
                this.id = id;
                this.time = DateTime.Now;
            }
        }

        private class TileResponse
        {
            public GeoTile tile;
            
            public ILoadingDataStrategy loadingStrategy; 
            
            public Action<byte[]> response;

            public RequestId id;

            /// <summary>
            /// Count of failed attempts so far; it sets the backoff before the next try.
            /// </summary>
            public int errors;
        }

        // 15 minutes
        private const int FAILING_TIME = 900000;
        private LockedQueue<TileResponse> requestsQueue;
        private LockedList<TileResponse> requestsRunning;

        private WebServiceManagerAsync webServiceManager;

        private int id = 0;

        // Not nice but working, we need use Application.persistentDataPath and pass it into Tasks to be accessed
        // Tasks are beign executed outside of UnityThreads and we are not allowed to access Applicaation.persistentDataPath in that context
        private string persistentDataPath;

        System.Random rng;

        /// <summary>
        /// Time since the last non-empty response; a new stopwatch replaces it on each success.
        /// </summary>
        System.Diagnostics.Stopwatch lastSuccess;

        public DataDownloaderAsync(string persistentDataPath)
        {
            this.requestsQueue = new LockedQueue<TileResponse>();
            this.requestsRunning = new LockedList<TileResponse>();
           
            this.webServiceManager = new WebServiceManagerAsync();
            this.webServiceManager.InitializeAddresses();

            this.persistentDataPath = persistentDataPath;
            rng = new System.Random();
            lastSuccess = System.Diagnostics.Stopwatch.StartNew();

        }

        public void AddRequestToQueue(GeoTile tile, Action<byte[]> actionOnEnd,ILoadingDataStrategy loadingStrategy)
        {
            TileResponse v = new TileResponse {
                tile = tile, 
                response = actionOnEnd, 
                id = new RequestId(id++), 
                loadingStrategy = loadingStrategy
                };
            EnqueueRequest(v);
        }

        private void EnqueueRequest(TileResponse tileResponse)
        {
            requestsQueue.Enqueue(tileResponse);
            TryToRunRequest();
        }

        /// <summary>
        /// Starts at most one queued request, and only while fewer than maxDataConcurrentRequests
        /// are running and shutdown has not begun.
        /// </summary>
        public void TryToRunRequest()
        {
            
            if (CityTileMap.END_THREADS)
            {
                return;
            }
            if (requestsRunning.Count() >= Config.instance.devConfig.webService.maxDataConcurrentRequests)
            {
                return;
            }

            if (requestsQueue.Count() > 0)
            {
                

                TileResponse tileResponse = requestsQueue.Dequeue();

                if (tileResponse.errors > 0)
                {
                    // smart retries with backoff to prevent suspecting sudden inavailable request flooding as DDoS
                    // and to prevent overloading servers after temporary inavailability
                    Debug.Log("sleeping for data tile: " + tileResponse.tile+" for "+ CalculateBackoff(tileResponse.errors));
                    // Thread.Sleep blocks the calling thread for the backoff, in milliseconds.
                    System.Threading.Thread.Sleep(CalculateBackoff(tileResponse.errors));
                }

                // Checked again because shutdown may have begun during the sleep; the request
                // dequeued above is then not started.
                if(CityTileMap.END_THREADS)
                {
                    return;
                }
                // Added to the running list before the call, so RequestResponse can find it even
                // if the response arrives at once.
                requestsRunning.Add(tileResponse);
                webServiceManager.CustomRequest(tileResponse.id, tileResponse.loadingStrategy.GenerateRequestURL(tileResponse.tile), tileResponse.loadingStrategy.CacheRequestURL(tileResponse.tile), this.RequestResponse);
            }
        }

        public void RequestResponse(RequestId id, byte[] result)
        {
            TileResponse tireResponse = requestsRunning.GetFirst(r => r.id == id);
            if (tireResponse == null)
            {
                Debug.LogWarning("Request with incorrect id (" + id + ") completed. This should not happen");
                return;
            }

            requestsRunning.Remove(tireResponse);
            // Null or empty bytes count as a failure.
            if (!result.IsNullOrEmpty())
            {
                tireResponse.response(result);
                
                // Starts the next queued request before caching, so the slot is reused without
                // waiting for the cache write.
                TryToRunRequest();
                tireResponse.loadingStrategy.CacheResponse(tireResponse.tile, result);
                lock (lastSuccess)
                {
                    lastSuccess = System.Diagnostics.Stopwatch.StartNew();
                }
            }
            else
            {
                lock (lastSuccess)
                {
                    // Failure is flagged only after more than 900000 ms without a success; the
                    // request is still re-queued below.
                    if (lastSuccess.ElapsedMilliseconds > FAILING_TIME)
                    {
                        // bad news everyone... we are gonna fail to get any data from server
                        utilities.SceneLoader.LoadingProgress.downloadFailed = true;
                    }
                }
                tireResponse.errors++;
                EnqueueRequest(tireResponse);
            }

        }

        /// <summary>
        /// Random delay in milliseconds from 0 up to floor((errors + 2.5)^4.5) minus one, with
        /// errors capped at 5. One error gives a bound of 280, so 0 to 279 ms; five or more give a
        /// bound of about 8665, so under about 8.7 s.
        /// </summary>
        public int CalculateBackoff(int errors)
        {
            if (errors > 5)
            {
                errors = 5;
            }
            return rng.Next(
                Mathf.FloorToInt(
                    Mathf.Pow(errors + 2.5f, 4.5f)
                )
            );
        }
    }
}
