/*
 * Downloads graphic map tiles with a cap on concurrent requests and unlimited retries with
 * randomized backoff. Textures that are empty, failed, 8x8 or unreadable count as unusable. Each
 * good download is queued in a static list of file paths and bytes rather than written at once.
 * UpdateWriteFiles then writes that queue to disk one file per call, and AllFileWrite reports when
 * the queue is empty. The tile style chosen in the constructor selects the server directory, cache
 * file and URL prefixes used to build every request and cache path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.templates;

namespace com.drarezo.worldmaker.data
{
    public class GraphicDownloader : MapDownloader
    {
        public GraphicDownloader(TileStyle tileStyle)
        {
            this.tileStyle = tileStyle;
            if (tileStyle == TileStyle.Operator112)
            {
                Debug.LogWarning("Plain png tiles are deprecated - use shader Operator 112 tiles");
            }
            // Field initializers run before this body, so these assignments replace the default
            // map, tile and MapTile prefixes. The plain style keeps the defaults.
            if (tileStyle == TileStyle.Operator112_Shader)
            {
                serverDirPrefix = "shader";
                cachePrefix = "shader";
                urlPrefix = "ShaderTile";
            }
        }


        string serverDirPrefix = "map";
        string cachePrefix = "tile";
        string urlPrefix = "MapTile";
        /// <summary>
        /// One shared wait object is reused for every poll while the concurrency limit is reached.
        /// </summary>
        WaitForSeconds w8ForMoment = new WaitForSeconds(0.1f);
        /// <summary>
        /// Static, so the pending writes of all downloader instances share one queue.
        /// </summary>
        static List<com.drarezo.utilities.templates.Tuple<string, byte[]>> filesToWrite = new List<com.drarezo.utilities.templates.Tuple<string, byte[]>>();

        public TileStyle tileStyle { get; private set; }

        public override IEnumerator DownloadDataQueued(GeoTile tile, Action<WebServiceManagerRoutines.Response> action)
        {
            // Polls every 0.1 seconds until fewer requests than the configured maximum are
            // running. The check and the increment below run in the same frame with no yield
            // between them, so two waiting coroutines cannot both take one free slot.
            while (RunningRequests >= Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.maxGraphicConcurrentRequests)
                yield return w8ForMoment;

            RunningRequests++;
            var response = new WebServiceManagerRoutines.Response();
            int errors = 0;
            bool textureCheck = false;

            // There is no retry limit. The loop exits only after a usable texture, and only then
            // is the slot released and action called.
            do
            {
                yield return DownloadData(tile, response, true);
                textureCheck = CheckIfTextureIsOk(response);

                if (!textureCheck)
                {
                    errors++;
                    Debug.Log("sleeping for graphic tile: " + tile.ToString() + " for " + CalculateBackoff(errors));
                    // CalculateBackoff is random and is called again here, so the delay slept is
                    // not the value logged above.
                    yield return new WaitForSeconds(CalculateBackoff(errors));
                }
                else
                {
                    CacheResponse(tile, response);
                }
            } while (!textureCheck);

            RunningRequests--;
            action.Invoke(response);
        }
        public static bool CheckIfTextureIsOk(WebServiceManagerRoutines.Response response)
        {
            //if we didnt download anything or the request did not pass, the tile is not usable
            if (response.request.downloadedBytes == 0 ||
                response.code != WebServiceManager.ResponseCode.PASS)
            {
                return false;
            }

            //if we downloaded a tiny texture - we know the server had problems, this is set 8x8 px
            try
            {
                // A download handler that is not a texture handler makes this cast throw, which
                // the catch below treats as an unusable tile.
                var texture = ((DownloadHandlerTexture)response.request.downloadHandler).texture;
                if (texture.width == 8 && texture.height == 8)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }
        public static void CleanStatic()
        {
            filesToWrite.Clear();
            filesToWrite = new List<com.drarezo.utilities.templates.Tuple<string, byte[]>>();
        }
        /// <summary>
        /// True once UpdateWriteFiles has drained every queued tile, or after CleanStatic discards
        /// them.
        /// </summary>
        public static bool AllFileWrite { get { return filesToWrite.Count == 0; } }

        /// <summary>
        /// Writes at most one file per call, newest entry first, so the disk work is spread over
        /// repeated calls.
        /// </summary>
        public static void UpdateWriteFiles()
        {
            if (filesToWrite.Count > 0)
            {
                com.drarezo.utilities.templates.Tuple<string, byte[]> tuple = filesToWrite[filesToWrite.Count - 1];
                System.IO.File.WriteAllBytes(tuple.Item1, filesToWrite[filesToWrite.Count - 1].Item2);
                filesToWrite.RemoveAt(filesToWrite.Count - 1);
            }
        }

        #region private methods

        protected override void CacheResponse(GeoTile geoTile, WebServiceManagerRoutines.Response response)
        {
            if (response.request.downloadedBytes == 0)
                return;//we didnt download anything - this is probably cached file


            // For the shader style and tile tx 100, ty 200, zoom 9, the file name is
            // shader_tx100_ty200_z9_v followed by Vars.MAPS_VERSION and .png, under
            // persistentDataPath/Maps.
            var tuple = new com.drarezo.utilities.templates.Tuple<string, byte[]>(
                string.Format("{0}/Maps/{1}_tx{2}_ty{3}_z{4}_v{5}.png",
                Application.persistentDataPath, cachePrefix, geoTile.tx, geoTile.ty, geoTile.zoom, Vars.MAPS_VERSION),
                 response.request.downloadHandler.data);
            filesToWrite.Add(tuple);
        }

        protected override string GetRequestParams(GeoTile geoTile)
        {
            // With the default prefix, tile tx 100, ty 200, zoom 9 gives
            // MapTile?tx=100&ty=200&zoom=9.
            return String.Format("{0}?tx={1}&ty={2}&zoom={3}",
                urlPrefix, geoTile.tx, geoTile.ty, geoTile.zoom);
        }

        protected override string GetRequestDir(GeoTile geoTile)
        {
            // The same tile gives map/100-200-9.png with the default prefix.
            return String.Format("{0}/{1}-{2}-{3}.png",
                serverDirPrefix, geoTile.tx, geoTile.ty, geoTile.zoom);
        }

        /// <summary>
        /// The upper bound is (errors + 2.5)^4.5 / 1000 seconds: about 0.28 s after one failure,
        /// 0.87 s after two, and about 25 s from the seventh failure on, where the cap holds it.
        /// The wait is drawn uniformly between zero and that bound.
        /// </summary>
        public static float CalculateBackoff(int errors)
        {
            if (errors > 7) { errors = 7; }
            return UnityEngine.Random.Range(0, Mathf.Pow(errors + 2.5f, 4.5f) / 1000); // exponential backoff
        }
        #endregion private methods

    }
}
