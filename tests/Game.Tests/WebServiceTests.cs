using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using com.drarezo.operator112;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's own requests against the web-service stand-in, started in-process and pointed at by the dev
    // config that the start writes.
    [Collection("Host")]
    public class WebServiceTests : IDisposable
    {
        public WebServiceTests()
        {
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "webservice-tests-" + Environment.ProcessId));
            WebService.Server.WriteDevConfig(WebService.Server.Start(0));
            Host.Reset();
            Config.instance.Reload();
            Program.Boot();
        }

        public void Dispose()
        {
            WebService.Server.Stop();
        }

        static void RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(60))
            {
                Host.Frame();
                Thread.Sleep(1);
            }
            Assert.True(done());
        }

        static string Fetch(Func<WebServiceManagerRoutines.Response, IEnumerator> routine, WebServiceManager.ResponseCode code = WebServiceManager.ResponseCode.PASS)
        {
            var response = new WebServiceManagerRoutines.Response();
            bool done = false;
            IEnumerator Then() { yield return routine(response); done = true; }
            CoroutineRunner.instance.StartCoroutine(Then());
            RunUntil(() => done);
            Assert.Equal(code, response.code);
            return response.request.downloadHandler.text;
        }

        // The free game's searches: a name, a place, a random city and a random place's districts, and a name
        // that matches nothing.
        [Fact]
        public void SearchRoutinesFindCities()
        {
            var service = new WebServiceManagerRoutines();
            service.InitializeAddresses();
            SuggestionList Cities(Func<WebServiceManagerRoutines.Response, IEnumerator> routine, WebServiceManager.ResponseCode code = WebServiceManager.ResponseCode.PASS) =>
                Serializer.ParseJsonFast<SuggestionList>(Fetch(routine, code));

            Assert.Equal("Warsaw", Cities(r => service.TranslateByNameService("war", false, r)).cities.Single().englishName);
            Assert.Equal("Paris", Cities(r => service.TranslateByLocService(false, 48.87f, 2.31f, r)).cities.Single().englishName);
            Assert.NotEmpty(Cities(r => service.RandomSuggestion(false, r)).cities.Single().name);
            long osmId = long.Parse(Fetch(service.RandomPlace));
            var districts = Serializer.ParseJsonFast<DistrictsData>(Fetch(r => service.DistrictsFromLocationService(osmId, r)));
            Assert.Equal(ResponseStatus.OK, districts.status);
            Assert.True(districts.areas.Length >= 6);
            // An answer that lists no city fails the check, so no server passes; its body still says not found.
            var none = Cities(r => service.TranslateByNameService("zzzz", false, r), WebServiceManager.ResponseCode.ERROR);
            Assert.Equal(ResponseStatus.NOT_FOUND, none.status);
        }

        // A data tile whose request fails before the request call returns (its only address forms no url) is matched
        // to its request and queued again with a backoff, not dropped as an unknown id with its slot kept.
        [Fact]
        public void FailedDataTileIsQueuedAgain()
        {
            Config.instance.devConfig.webService.generateAddresses = new[] { "no host" };
            var downloader = new DataDownloaderAsync(Application.persistentDataPath);
            bool retried = false;
            Application.LogCallback onLog = (text, stack, type) =>
            {
                if (text.StartsWith("sleeping for data tile"))
                {
                    retried = true;
                    CityTileMap.END_THREADS = true;
                }
            };
            Application.logMessageReceived += onLog;
            CityTileMap.END_THREADS = false;
            try
            {
                var tile = new GeoTiling().tileForXY(9147, 5395, CityTileMap.ZOOM);
                downloader.AddRequestToQueue(tile, data => { }, new DataLoadStrategy(DataLoader.DataFormat.JSON, new CityTileMap.LoadedData<CityData>()));
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                CityTileMap.END_THREADS = false;
            }
            Assert.True(retried);
        }

        // A campaign district's tiles: the data tiles come from the server through DataLoaderAsync and merge to a
        // connected road network of at least minRoadsCount in the district; every picture tile of the grid and
        // its margin gets a texture.
        [Fact]
        public void CampaignDistrictTilesLoad()
        {
            string file = Application.streamingAssetsPath + "/BuiltinMaps/DistrictsData/Warsaw.json";
            var ochota = Serializer.ParseJsonFast<DistrictsData>(File.ReadAllText(file)).areas.Single(a => a.Name == "Ochota");
            var map = new GameObject("City").AddComponent<CityTileMap>();
            float[] bbox = map.GetBbox(new[] { ochota });
            var tiling = new GeoTiling();
            GeoTile start = tiling.tileForLatLon(bbox[3], bbox[0], CityTileMap.ZOOM), end = tiling.tileForLatLon(bbox[1], bbox[2], CityTileMap.ZOOM);
            map.gridSpanW = (int)(end.tx - start.tx + 1);
            map.gridSpanH = (int)(end.ty - start.ty + 1);

            CityTileMap.END_THREADS = false;
            var loaded = new CityTileMap.LoadedData<CityData>();
            var strategy = new DataLoadStrategy(DataLoader.DataFormat.JSON, loaded);
            File.Delete(strategy.FilePathDisk(start));
            var loader = new DataLoaderAsync(map, start, DataLoader.DataFormat.JSON, strategy);
            map.StartCoroutine(loader.Load());
            RunUntil(() => loader.IsDone);
            Assert.Equal("fromServer", loaded.analyticsLabel);
            Assert.NotNull(loaded.merged.minigridData.fireFuel);
            var area = ochota.bounds[0];
            var inDistrict = loaded.merged.highways.Where(r =>
                (r.x[0] + r.x[1]) / 2 > area.x.Min() && (r.x[0] + r.x[1]) / 2 < area.x.Max() &&
                (r.y[0] + r.y[1]) / 2 > area.y.Min() && (r.y[0] + r.y[1]) / 2 < area.y.Max()).ToList();
            Assert.True(Navigation.FindMaxConnectedSubgraph(inDistrict, out _).Item1.Count >= Config.instance.devConfig.cityGeometry.minRoadsCount);

            var grid = new GameObject("tileGrid").AddComponent<TileGrid>();
            grid.startTx = start.tx;
            grid.startTy = start.ty;
            grid.w = map.gridSpanW;
            grid.h = map.gridSpanH;
            grid.zoom = CityTileMap.ZOOM;
            grid.quadSize = Config.instance.devConfig.cityGeometry.quadSize;
            grid.UpdateGrid();
            RunUntil(() => grid.GridComplete);
            Assert.Equal((grid.w + 2) * (grid.h + 2), grid.allTiles.Count(t => t.IsTextureSet));
        }
    }
}
