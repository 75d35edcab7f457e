/*
 * Base for tile downloaders. The constructor creates a web service helper and initializes its
 * addresses. DownloadData asks the subclass for a tile's query string and directory and passes
 * both, with the caller's response object, to one custom request. Subclasses supply queued
 * downloading, caching and the rules for building those two strings.
 */
using System;
using System.Collections;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.templates;

namespace com.drarezo.worldmaker.data
{
    public abstract class MapDownloader
    {
        private WebServiceManagerRoutines webServiceManager;
        /// <summary>
        /// Only subclasses change this count. GraphicDownloader uses it to cap concurrent requests.
        /// </summary>
        public int RunningRequests { get; protected set; }
        public MapDownloader()
        {
            webServiceManager = new WebServiceManagerRoutines();
            webServiceManager.InitializeAddresses();
        }
        public IEnumerator DownloadData(GeoTile tile, WebServiceManagerRoutines.Response response, bool isTexture = false)
        {
            string requestParams = GetRequestParams(tile);
            string requestDir = GetRequestDir(tile);
            yield return webServiceManager.CustomRequest(requestParams, requestDir, response, isTexture: isTexture);
        }

        public abstract IEnumerator DownloadDataQueued(GeoTile tile, Action<WebServiceManagerRoutines.Response> action);
        protected abstract void CacheResponse(GeoTile geoTile, WebServiceManagerRoutines.Response response);
        protected abstract string GetRequestParams(GeoTile geoTile);
        protected abstract string GetRequestDir(GeoTile geoTile);
    }
}
