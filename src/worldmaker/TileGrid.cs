/*
 * Builds a rectangular block of map tiles as children of this object and tracks when their
 * textures have all arrived. UpdateGrid starts a coroutine that first fetches the map bundle for
 * the area. It then creates one tile per cell, including a one-cell ring around the w by h area,
 * spreading the work over frames. After that it checks once a second until every tile reports its
 * texture set. TotalGraphicsTiles and CurrentGraphicTiles report progress, and GridComplete turns
 * true at the end.
 */
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker.builder;
using com.drarezo.worldmaker.data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.worldmaker
{
    public class TileGrid : MonoBehaviour
    {

        public const int BORDER_WIDTH = 1;

        /// <summary>
        /// TOP LEFT X
        /// </summary>
        public long startTx;

        /// <summary>
        /// TOP LEFT Y
        /// </summary>
        public long startTy;


        public int w;

        public int h;

        public int zoom;

        public float quadSize;


        public TileStyle tileStyle;

        public TileMode tileMode;


        public bool skipCache;


        public bool skipBuiltin;



        /// <summary>
        /// Reports true when the grid has completed materials and textures.
        /// </summary>
        public bool GridComplete { get; private set; }

        public int TotalGraphicsTiles { get; private set; }

        public int CurrentGraphicTiles { get; private set; }

        private MapDownloader mapDownloader;

        private AssetBundle mapBundle;

        /// <summary>
        /// The list of all tiles in the grid.
        /// </summary>
        public List<CityTileMaterial> allTiles;


        /// <summary>
        /// Returns at once. GridComplete, which is reset at the coroutine's start, tells when the
        /// tiles are ready.
        /// </summary>
        public void UpdateGrid()
        {
            StartCoroutine(UpdateRoutine());
        }




        /// <summary>
        /// Creates all tiles over multiple frames and waits until
        /// every tile has its texture set.
        /// </summary>
        private IEnumerator UpdateRoutine()
        {
            Debug.Log("UpdateRoutine1");
            GridComplete = false;

            mapDownloader = new GraphicDownloader(tileStyle);

            CoroutineResponse<AssetBundle> result = new CoroutineResponse<AssetBundle>();
            Debug.Log("UpdateRoutine2");
            // Requests the bundle for the inclusive tile range: startTx 100 with w 4 covers x
            // 100..103. The border ring built below lies outside this range.
            yield return MapBundles.Find(startTx, startTy, (startTx + w - 1), (startTy + h - 1), result);
            Debug.Log("UpdateRoutine3");
            mapBundle = result.responseObject;

            // Nothing is built when the CityTileMap END_THREADS flag is set, and GridComplete then
            // stays false.
            if (CityTileMap.END_THREADS)
            {
                yield break;
            }
            List<CityTileMaterial> materials = new List<CityTileMaterial>();

            allTiles = new List<CityTileMaterial>();

            yield return null;
            float timeLastFrame = Time.realtimeSinceStartup;
            // Whenever a frame's tile creation passes about 1/15 second, the loop yields to the
            // next frame.
            float timeCheck = 1f / 15f;
            var workshopMaps = com.drarezo.utilities.workshop.mods.ModsLoader.GetModsOfType(com.drarezo.utilities.workshop.mods.ModType.MAPS);
            // Both loops start at -1 and stop at w and h, so (w+2)*(h+2) tiles are built: a 3 by 2
            // grid gives 20.
            for (int ix = -1; ix < (w + 1); ix++)
            {
                for (int iy = -1; iy < (h + 1); iy++)
                {
                    long tx = startTx + ix;
                    long ty = startTy + iy;
                    if (!operator112.util.Config.instance.devConfig.optimizationConfig.hideDebugAnoyingLogs)
                    {
                        Debug.Log("creating tile: " + ix + " - " + iy);
                    }
                    materials.Add(CreateSimpleTile(tx, ty, ix, iy, result.responseObject, workshopMaps));
                    if (Time.realtimeSinceStartup - timeLastFrame > timeCheck)
                    {
                        yield return null;
                        timeLastFrame = Time.realtimeSinceStartup;
                    }
                }
            }
            // allTiles gets its own list, since materials is emptied below as tiles finish.
            allTiles = materials.ToArray().ToList();

            Debug.Log("UpdateRoutine4");
            int total = materials.Count;
            {
                CurrentGraphicTiles = total;
                TotalGraphicsTiles = total;
            }



            // Walks backwards and removes finished tiles. On the first unfinished tile it waits a
            // second and sets i to Count, so the decrement restarts the scan from the end. The
            // loop ends only once every tile's texture is set.
            for (int i = materials.Count - 1; i >= 0; i--)
            {
                if (!materials[i].IsTextureSet)
                {
                    i = materials.Count;
                    yield return delay;
                }
                else
                {
                    materials.RemoveAt(i);
                }
                // Counts tiles still waiting, falling from the total to zero.
                CurrentGraphicTiles = materials.Count;
            }

            Debug.Log("UpdateRoutine5");
            GridComplete = true;

        }

        /// <summary>
        /// Builds the tile at grid coordinates ix, iy.
        /// </summary>
        /// <param name="tx">Starting at TOP LEFT</param>
        /// <param name="ty">Starting at TOP LEFT</param>
        private CityTileMaterial CreateSimpleTile(long tx, long ty, int ix, int iy, AssetBundle mapBundle, List<System.IO.DirectoryInfo> workshopMaps)
        {

            // Each tile gets this grid's style, cache flags, the game camera, the shared
            // downloader and the fetched bundle.
            return new CityTileBuilder(this.transform, tx, ty, ix, iy, mapDownloader)
                .SetTileStyle(tileStyle)
                .SetSkipCache(skipCache, skipBuiltin)
                .SetCameraListener(operator112.managers.CameraManager.instance.GameCamera)
                .SetMapBundle(mapBundle)
                .SetWorkshopMaps(workshopMaps)
                .Build();
        }

        /// <summary>
        /// One shared one-second wait, reused by every check of the polling loop.
        /// </summary>
        private static WaitForSeconds delay = new WaitForSeconds(1f);
    }
}
