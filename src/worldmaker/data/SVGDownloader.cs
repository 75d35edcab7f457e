/*
 * Downloads SVG map tiles with a cap on concurrent requests, retrying until a tile arrives.
 * DownloadDataQueued waits a frame at a time while the shared RunningRequests count is at the
 * config limit. It then repeats DownloadData every 0.1 seconds until the response has bytes and a
 * PASS code, frees its slot and passes the response to the callback. The tile coordinates give
 * both the request path and the query.
 */
using System;
using System.Collections;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;

namespace com.drarezo.worldmaker.data
{
	public class SVGDownloader: MapDownloader
	{
		public SVGDownloader() { }

		 public override IEnumerator DownloadDataQueued(GeoTile tile, Action<WebServiceManagerRoutines.Response> action)
        {
            while (RunningRequests >= Singleton<Config>.instance.devConfig.webService.maxGraphicConcurrentRequests)
            {
                yield return null;
            }
            RunningRequests++;
            
            var response = new WebServiceManagerRoutines.Response();
            do
            {
                yield return DownloadData(tile, response, false);
                yield return new UnityEngine.WaitForSeconds(0.1f);
            }
            while (response.request.downloadedBytes == 0 || response.code != WebServiceManager.ResponseCode.PASS);

            RunningRequests--;
            action(response);
            CacheResponse(tile, response);
        }

        protected override void CacheResponse(GeoTile geoTile, WebServiceManagerRoutines.Response response)
        {
            if (response.request.downloadedBytes == 0)
                return;
        }

        protected override string GetRequestDir(GeoTile geoTile)
        {
            // For tx 3, ty 5 and zoom 12 this gives "svg/3-5-12.svg".
            return string.Format("{0}/{1}-{2}-{3}.{4}", "svg", geoTile.tx, geoTile.ty, geoTile.zoom, "svg");
        }

        protected override string GetRequestParams(GeoTile geoTile)
        {
            return "MapTile?tx=" + geoTile.tx + "&ty=" + geoTile.ty + "&zoom=" + geoTile.zoom;
        }
	}
}
