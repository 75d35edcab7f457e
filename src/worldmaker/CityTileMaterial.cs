/*
 * Drives one map tile's quad: it picks where the tile's texture comes from, shows or hides the
 * tile as the camera moves, splits it into four children at closer range, and frees hidden
 * textures to save memory. Set copies a builder's settings and calls Init. Init puts the tile in
 * the shared listCityTileMap when a camera is given, then loads the texture for a root tile or
 * hides a child. Texture lookup tries the disk cache, then the builtin bundle or streaming assets,
 * then workshop folders, then a queued server download, and each path ends in ProcessTexture.
 * Static methods walk listCityTileMap for camera updates and memory trimming, and textureToComres
 * holds textures waiting for compression, shared by every tile.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.util;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.extensions;
using com.drarezo.worldmaker.builder;
using com.drarezo.worldmaker.data;
using UnityEngine;
using UnityEngine.Networking;

namespace com.drarezo.worldmaker
{
    public class CityTileMaterial : MonoBehaviour
    {
        #region private_statics_
        /// <summary>
        /// Tint shown while no texture is set; ProcessTexture resets it to white.
        /// </summary>
        private static Color unloadedTileColor = new Color32(40, 60, 96, 255);
        /// <summary>
        /// Holds each tile whose Init saw a camera; the static camera and RAM passes walk it, and
        /// OnDestroy removes entries.
        /// </summary>
        public static List<CityTileMaterial> listCityTileMap = new List<CityTileMaterial>();
        /// <summary>
        /// Textures waiting for Compress. ProcessTexture and the disk and workshop loaders fill it,
        /// UpdateCityTileMaterialCompresTexture drains it from the end, and CheckAndReduceRam
        /// removes textures it destroys.
        /// </summary>
        private static List<Texture2D> textureToComres = new List<Texture2D>();//my optimization
        /// <summary>
        /// Counts reloads in ShowTile; the next counter counts texture destructions in
        /// CheckAndReduceRam.
        /// </summary>
        public static int countReadAgainFromDiskOptymlaization = 0;
        public static int countDeleteFromDiskOptymlaization = 0;
        /// <summary>
        /// Call counter that lets CheckAndReduceRam do its pass only every 120th call.
        /// </summary>
        private static int checkAndReduceRamCount = 0;//my optimization
        #endregion

        #region private fields

        private GeoTile geoTile;
        private TileStyle tileStyle;
        private bool skipCache;
        private bool skipBuiltin;
        /// <summary>
        /// Serves both as the tile's footprint in IsInRect and, multiplied by scale, as the camera
        /// height threshold.
        /// </summary>
        private float quadSize;
        private bool isChildTile;
        private bool isExtendedTile;
        private int mapWidth;
        private int mapHeight;
        private float scale;
        private int division;
        /// <summary>
        /// Tile origin; each child is offset from it by half of scale.
        /// </summary>
        [SerializeField] private float ix;
        [SerializeField] private float iy;
        private MapDownloader mapDownloader;
        private MapCamera mapCamera;
        private AssetBundle mapBundle;
        private List<DirectoryInfo> workshopMaps;


        /// <summary>
        /// SetTile stores the built URL here, but only geoTile is passed to mapDownloader.
        /// </summary>
        [SerializeField] private string downloadUrl;


        /// <summary>
        /// Set once the four children exist, so a tile subdivides at most once.
        /// </summary>
        private bool childsSpawned;
        /// <summary>
        /// True from SetTile until ProcessTexture runs; it keeps OnCameraPositionChanged from
        /// starting another load or show in the meantime.
        /// </summary>
        private bool textureDownloading;
        private Renderer tileRenderer;
        private Collider tileCollider;
        private bool wasInit;


        /// <summary>
        /// Seconds a tile must stay hidden before CheckAndReduceRam may destroy its texture.
        /// </summary>
        private const float timeToRemoveFromRam = 60f;//my optimization
        /// <summary>
        /// Time of the last ShowTile. It starts at MaxValue so that time - timeShow is negative,
        /// and a tile never shown is never freed.
        /// </summary>
        float timeShow = float.MaxValue;//my optimization

        #endregion

        #region public properties

        /// <summary>
        /// ProcessTexture sets this and nothing here clears it, even after CheckAndReduceRam
        /// destroys the texture; ShowTile detects that case itself.
        /// </summary>
        public bool IsTextureSet { get; private set; }

        public float Ix
        {
            get { return ix; }
        }

        public float Iy
        {
            get { return iy; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Copies every builder setting and then runs Init. This must happen before any camera
        /// update, because Init fetches the renderer and collider those paths use.
        /// </summary>
        public void Set(CityTileBuilder b)
        {
            geoTile = b.GeoTile;
            tileStyle = b.TileStyle;
            skipCache = b.SkipCache;
            skipBuiltin = b.SkipBuiltin;
            quadSize = b.QuadSize;

            isChildTile = b.IsChildTile;
            mapWidth = b.MapWidth;
            mapHeight = b.MapHeight;
            scale = b.Scale;
            division = b.Division;
            ix = b.Ix;
            iy = b.Iy;

            mapDownloader = b.MapDownloader;
            mapCamera = b.MapCamera;
            mapBundle = b.MapBundle;
            workshopMaps = b.WorkshopMaps;

            Init();
        }

        /// <summary>
        /// Builds the download URL from the tile style. Two styles use fixed public tile servers
        /// with zoom/x/y paths and ignore serverAddress. SRTM and Operator112 query serverAddress
        /// with tx, ty and zoom, and every other style falls through to the shader endpoint.
        /// </summary>
        public string GetTileUrl(string serverAddress, long tx, long ty, int zoom)
        {
            switch (tileStyle)
            {
                case TileStyle.StamenWatercolor:
                    return string.Format("http://b.tile.stamen.com/watercolor/{0}/{1}/{2}.jpg", zoom, tx, ty);
                case TileStyle.OSM:
                    return string.Format("http://a.tile.openstreetmap.org/{0}/{1}/{2}.png", zoom, tx, ty);
                case TileStyle.SRTM:
                    return string.Format("http://{0}/srtm_tile?tx={1}&ty={2}&zoom={3}", serverAddress, tx, ty, zoom);
                case TileStyle.Operator112:
                    return string.Format("http://{0}/MapTile?tx={1}&ty={2}&zoom={3}", serverAddress, tx, ty, zoom);
                default:
                    return string.Format("http://{0}/ShaderTile?tx={1}&ty={2}&zoom={3}", serverAddress, tx, ty, zoom);
            }
        }

        /// <summary>
        /// Only Operator112 and Operator112_Shader have a file prefix. Every other style gets null,
        /// which makes the disk, builtin and workshop loaders return null at once.
        /// </summary>
        public string GetCachePrefix(TileStyle tile)
        {
            switch (tile)
            {
                case TileStyle.Operator112:
                    return "tile";
                case TileStyle.Operator112_Shader:
                    return "shader";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Chooses the Resources material name from the tile's own style: the shader material for
        /// Operator112_Shader, MapTileMaterial for every other style.
        /// </summary>
        public string GetMaterial(TileStyle tile)
        {
            switch (tileStyle)
            {
                case TileStyle.Operator112_Shader:
                    return "MapShaderMaterial";
                case TileStyle.Operator112:
                case TileStyle.SRTM:
                default:
                    return "MapTileMaterial";
            }
        }

        /// <summary>
        /// Forwards a camera change to each registered tile in list order.
        /// </summary>
        public static void OnCameraPositionChangedStatic(
            Rect cameraView,
            Vector3 cameraPosition)
        {
            for (int i = 0; i < listCityTileMap.Count; i++)
            {
                listCityTileMap[i].OnCameraPositionChanged(cameraView, cameraPosition);
            }
        }

        /// <summary>
        /// Does nothing for a tile outside the view. Inside it, the camera height picks the action:
        /// below quadSize*scale the tile splits (only at zoom 16 or less and quality level above
        /// 0); below twice that it loads or shows its texture; above that a child hides and a root
        /// stays as it is. Example: quadSize 10 and scale 1 give a split below y 10 and a show
        /// below y 20.
        /// </summary>
        public void OnCameraPositionChanged(
            Rect cameraView,
            Vector3 cameraPosition
        )
        {
            if (IsInRect(cameraView))
            {
                if (!childsSpawned && geoTile.zoom <= 16 && cameraPosition.y < (quadSize * scale) &&
                    Config.instance.playerConfig.options.graphics.qualityLevel > 0)
                {
                    // Children take tile indices 2tx..2tx+1 and 2ty..2ty+1 at the next zoom, so
                    // tile (5,3) yields (10,6), (11,6), (10,7) and (11,7). Their origins step by
                    // half the scale, which matches the halved scale each child receives.
                    CreateChildTile(geoTile.tx * 2, geoTile.ty * 2, Ix, Iy);
                    CreateChildTile(geoTile.tx * 2 + 1, geoTile.ty * 2, Ix + scale / 2, Iy);
                    CreateChildTile(geoTile.tx * 2, geoTile.ty * 2 + 1, Ix, Iy + scale / 2);
                    CreateChildTile(geoTile.tx * 2 + 1, geoTile.ty * 2 + 1, Ix + scale / 2, Iy + scale / 2);
                    childsSpawned = true;
                }

                if (cameraPosition.y < (quadSize * scale * 2))
                {
                    // Skipped while a load is pending, so a tile never starts a second load.
                    if (!textureDownloading)
                    {
                        if (!IsTextureSet)
                        {
                            SetTile();
                        }
                        else
                        {
							ShowTile();
                        }
                    }
                }
                else
                {
                    if (isChildTile)
                    {
                        HideTile();
                    }
                }
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// The tile joins listCityTileMap only when a camera is set; without one it gets no camera
        /// updates and no RAM trimming. A root tile loads its texture at once, while a child starts
        /// hidden until the camera comes close.
        /// </summary>
        public void Init()
        {
            if (mapCamera != null)
            {
                if (wasInit)
                {
                    Debug.LogError("154 two time ");
                }
                wasInit = true;
                listCityTileMap.Add(this);
            }
            tileRenderer = GetComponent<Renderer>();
            tileCollider = GetComponent<Collider>();
            if (!isChildTile)
            {
              
                SetTile();
            }
            else
            {
                HideTile();
            }
        }
    


        /// <summary>
        /// Puts the material on with the unloaded tint first, then tries disk, builtin and workshop
        /// in that order. Only when all three give null does it queue a server download, whose
        /// non-null response continues in ProcessResponse.
        /// </summary>
        private void SetTile()
        {
			textureDownloading = true;
            Texture2D tileTexture;
            // Always uses the first entry of Vars.GENERATE_ADDRESSES as the server address.
            string url = GetTileUrl(Vars.GENERATE_ADDRESSES[0], geoTile.tx, geoTile.ty, geoTile.zoom);
            downloadUrl = url;
            string materialName = GetMaterial(tileStyle);
            Material material = Resources.Load<Material>(materialName);
            tileRenderer.material = material;
            tileRenderer.material.color = unloadedTileColor; 
            tileTexture = TextureFromDisk();
            if (tileTexture == null)
            {
                tileTexture = TextureFromBuiltin();
            }

            if (tileTexture == null)
            {
                tileTexture = TextureFromWorkshop();
            }

            if (tileTexture == null)
            {
                StartCoroutine(mapDownloader.DownloadDataQueued(geoTile, (action) =>
                {
                    if (action != null)
                    {
                        ProcessResponse(action);
                    }
                }));
            }
            else
            {
                ProcessTexture(tileTexture);
            }
        }

        private void ProcessResponse(WebServiceManagerRoutines.Response response)
        {
            StartCoroutine(ProcessResponse2(response));
        }
         
        
        /// <summary>
        /// Waits before using the download so a disk copy can appear. With the config flag set, it
        /// waits until GraphicDownloader.AllFileWrite is true, giving up after 10 seconds;
        /// otherwise it waits a fixed 0.1 seconds plus two frames. It then prefers the disk texture
        /// and destroys the downloaded one, or falls back to the download, and disposes the request
        /// in both cases.
        /// </summary>
        IEnumerator ProcessResponse2(WebServiceManagerRoutines.Response response)
        {
            if (Config.instance.devConfig.optimizationConfig.showTileGraphicsAfterWaitingToWriteTextureOnDisk)
            {
                float time = Time.time;
                while (!GraphicDownloader.AllFileWrite)
                {
                    yield return null;
                    if (Time.time - time > 10)
                    {
                        Debug.Log("force to get texture not from disk Time.time - time > 10");
                        break;
                    }
                }
            }
            else
            {
             
                yield return new WaitForSeconds(0.1f);
                yield return null;
                yield return null;
            }
            
            
            
            // The handler must be a DownloadHandlerTexture; this cast throws for any other
            // handler.
            Texture2D tex2 = ((DownloadHandlerTexture) response.request.downloadHandler).texture;
            Texture2D texture = TextureFromDisk();
            if (texture != null)
            {
                if (tex2 != null)
                {
                    Destroy(tex2);
                }
                ProcessTexture(texture);
            }
            else
            {
                ProcessTexture(tex2);
            }
            response.request.Dispose();
        }

        /// <summary>
        /// Empties and replaces both shared lists. Tiles still alive are then in no list, so the
        /// static camera and RAM passes skip them.
        /// </summary>
        public static void CleanStatic()
        {
            textureToComres.Clear();
            textureToComres = new List<Texture2D>();
            listCityTileMap.Clear();
            listCityTileMap = new List<CityTileMaterial>();
        }
        
        
        /// <summary>
        /// Compresses and removes the most recently added texture, one per call, so the work is
        /// spread over as many calls as there are queued textures.
        /// </summary>
        public static void UpdateCityTileMaterialCompresTexture()
        {
            if (textureToComres.Count > 0)
            {
                
                textureToComres[textureToComres.Count - 1].Compress(
                    Config.instance.devConfig.optimizationConfig.compresTileHightQuality);
                textureToComres.RemoveAt(textureToComres.Count - 1);
            }
        }

        /// <summary>
        /// When compression is enabled it queues a readable texture. It then sets Repeat wrapping,
        /// clears the unloaded tint, shows the tile and marks the load as finished.
        /// </summary>
        private void ProcessTexture(Texture2D tex)
        {
            if (Config.instance.devConfig.optimizationConfig.compresTileTexture)
            {
                if (tex.isReadable)
                {
                    textureToComres.Add(tex);
                }
            }

            tex.wrapMode = TextureWrapMode.Repeat;
            tileRenderer.material.color = Color.white;
             tileRenderer.material.mainTexture = tex;
            ShowTile();
            IsTextureSet = true;
            textureDownloading = false;
        }

        /// <summary>
        /// Returns null when the cache is skipped, the style has no prefix or the file is missing.
        /// Example: prefix tile, tx 10, ty 6 and zoom 14 give Maps/tile_tx10_ty6_z14_vN.png under
        /// persistentDataPath, where N is Vars.MAPS_VERSION.
        /// </summary>
        private Texture2D TextureFromDisk()
        {
            if (skipCache)
                return null;
            string prefix = GetCachePrefix(tileStyle);
            if (prefix == null)
                return null;
            string path = string.Format(
                "{0}/Maps/{1}_tx{2}_ty{3}_z{4}_v{5}.png",
                Application.persistentDataPath,
                prefix,
                geoTile.tx,
                geoTile.ty,
                geoTile.zoom,
                Vars.MAPS_VERSION
            );

            if (!File.Exists(path))
                return null;
            // LoadImage replaces the 2×2 placeholder size with the image's real size.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            texture.LoadImage(File.ReadAllBytes(path));
            // An 8×8 result counts as no texture, so the caller goes on to the next source.
            if (texture.width == 8 && texture.height == 8)
            {
                return null;
            }

            if (Config.instance.devConfig.optimizationConfig.compresTileTexture)
            {
                textureToComres.Add(texture);
            }

            return texture;
        }

        /// <summary>
        /// Looks through the workshop folders in list order for the same file name as the disk
        /// cache, without the Maps subfolder. The first folder that has the file decides the
        /// result, including null for an 8×8 image, so later folders are not tried.
        /// </summary>
        private Texture2D TextureFromWorkshop()
        {
            if (workshopMaps.IsNullOrEmpty())
                return null;
            string prefix = GetCachePrefix(tileStyle);
            if (prefix == null)
                return null;

            foreach (var map in workshopMaps)
            {
                string path = string.Format(
                    "{0}/{1}_tx{2}_ty{3}_z{4}_v{5}.png",
                    map.FullName,
                    prefix,
                    geoTile.tx,
                    geoTile.ty,
                    geoTile.zoom,
                    Vars.MAPS_VERSION
                );

                if (!File.Exists(path))
                    continue;

                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
                texture.LoadImage(File.ReadAllBytes(path));
                if (texture.width == 8 && texture.height == 8)
                {
                    return null;
                }

                if (Config.instance.devConfig.optimizationConfig.compresTileTexture)
                {
                    textureToComres.Add(texture);
                }

                return texture;
            }

            return null;
        }

        /// <summary>
        /// Checks the loaded asset bundle by bare file name first, then
        /// streamingAssets/BuiltinMaps. This loader neither rejects 8×8 images nor queues for
        /// compression itself, though ProcessTexture may still queue the texture if it is readable.
        /// </summary>
        private Texture2D TextureFromBuiltin()
        {
            if (skipBuiltin)
                return null;
            string prefix = GetCachePrefix(tileStyle);
            if (prefix == null)
                return null;
            string filename = string.Format(
                "{0}_tx{1}_ty{2}_z{3}_v{4}.png",
                prefix,
                geoTile.tx,
                geoTile.ty,
                geoTile.zoom,
                Vars.MAPS_VERSION
            );

            if (mapBundle != null && mapBundle.Contains(filename))
            {
                return mapBundle.LoadAsset<Texture2D>(filename);
            }

            string path = string.Format(
                "{0}/BuiltinMaps/{1}",
                Application.streamingAssetsPath,
                filename
            );

            if (!File.Exists(path))
                return null;
            // Uses the default format with mipmaps, unlike the RGB24 textures without mipmaps made
            // by the disk and workshop loaders.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(path));
            return texture;
        }

        /// <summary>
        /// The child keeps this tile's style, cache flags, quad size, camera and bundle, with zoom
        /// one higher and half the scale, and the builder receives this transform.
        /// </summary>
        private void CreateChildTile(long tx, long ty, float ix, float iy)
        {
            new CityTileBuilder(transform, tx, ty, ix, iy, mapDownloader)
                .SetZoom(geoTile.zoom + 1)
                .SetTileStyle(tileStyle)
                .SetSkipCache(skipCache, skipBuiltin)
                .SetQuadSize(quadSize)
                .SetCameraListener(mapCamera)
                .SetMapBundle(mapBundle)
                .AsChildTile(scale / 2)
                .Build();
        }

        /// <summary>
        /// Tests overlap on the XZ plane: the tile is a quadSize square at its position, and the
        /// view rect's x and y map to world x and z. Both Y extents straddle 0, so height never
        /// excludes a tile. Example: a tile at x 0 with quadSize 10 spans -5..5 and overlaps any
        /// rect whose x range reaches into that span.
        /// </summary>
        private bool IsInRect(Rect rect)
        {
            Bounds quad = new Bounds(
                new Vector3(transform.position.x, 0.0f, transform.position.z),
                new Vector3(quadSize, 1, quadSize)
            );
            Bounds testing = new Bounds(
                new Vector3(rect.center.x, 0.0f, rect.center.y),
                new Vector3(rect.width, 10, rect.height)
            );
            if (quad.Intersects(testing))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets timeShow and enables the renderer and collider on each call. Repeated camera
        /// updates therefore keep restarting the hidden-time clock while the tile is visible.
        /// </summary>
        void ShowTile()
        {
            if (Config.instance.devConfig.optimizationConfig.reduceRamCityTileMap)
            {
                float time = Time.time;
                // Reloads only a tile whose texture CheckAndReduceRam destroyed, which can happen
                // only after it was hidden longer than timeToRemoveFromRam. When disk and builtin
                // give nothing, SetTile tries the workshop and the server.
                if (!tileRenderer.enabled && time - timeShow > timeToRemoveFromRam
                    && tileRenderer.material.mainTexture == null)
                {
                    
                    countReadAgainFromDiskOptymlaization++;
                    Texture2D texture = TextureFromDisk();
                    if (texture == null)
                    {
                        texture = TextureFromBuiltin();
                    }

                    if (texture == null)
                    {
                        Debug.LogError("this is error you deletet texture when you play");
                        // SetTile puts back the unloaded tint, and the tile is still enabled below
                        // while any download runs.
                        SetTile();
                    }
                    else
                    {                    
                        ProcessTexture(texture);
                    }
                }
            
            }
            timeShow = Time.time;    
            tileRenderer.enabled = true;
            if (tileCollider != null)
            {
                tileCollider.enabled = true;
            }
        }

        /// <summary>
        /// Leaves the texture and timeShow untouched, so hidden time counts from the last ShowTile.
        /// </summary>
        void HideTile()
        {
            tileRenderer.enabled = false;
            if (tileCollider != null)
            {
                tileCollider.enabled = false;
            }
        }
    
        
        /// <summary>
        /// Runs its pass only on calls that are multiples of 120; the 240th call runs it, the 241st
        /// does not. For each registered tile hidden longer than timeToRemoveFromRam with a
        /// readable texture, it drops the texture from the compression queue, destroys it and
        /// clears mainTexture, and ShowTile reloads it on the next show. Textures that are not
        /// readable are never freed here.
        /// </summary>
        public static void CheckAndReduceRam()
        {
            checkAndReduceRamCount++;
            if (checkAndReduceRamCount % 120 == 0)
            {
                if (Config.instance.devConfig.optimizationConfig.reduceRamCityTileMap)
                {
                    float time = Time.time;
                    for (int i = 0; i < listCityTileMap.Count; i++)
                    {
                        if (!listCityTileMap[i].tileRenderer.enabled && time - listCityTileMap[i].timeShow > timeToRemoveFromRam
                            && listCityTileMap[i].tileRenderer != null
                            && listCityTileMap[i].tileRenderer.material.mainTexture != null &&
                            listCityTileMap[i].tileRenderer.material.mainTexture.isReadable)
                        {
                            countDeleteFromDiskOptymlaization++;
                            textureToComres.Remove(listCityTileMap[i].tileRenderer.material.mainTexture as Texture2D);
                            Destroy(listCityTileMap[i].tileRenderer.material.mainTexture);

                            listCityTileMap[i].tileRenderer.material.mainTexture = null;
                        }
                    }
                }
            }
        }

        #endregion
    
        #region callbacks
    

        /// <summary>
        /// Removes this tile from the shared list so the static passes stop reaching it.
        /// </summary>
        private void OnDestroy()
        {
            listCityTileMap.Remove(this);
        }
    
        #endregion

        /// <summary>
        /// Splits the tile texture into a divider×divider grid and marks a cell true when any
        /// sampled pixel passes IsWaterPixel. A texture that is not readable is first copied with
        /// GetReadableTexture; with no texture, the grid comes back all false. Example: width 256
        /// and divider 8 give 32-pixel cells, and cell (2,3) starts at pixel (64,96).
        /// </summary>
        public bool[,] GetWaterArray(int divider)
        {
            Texture2D you = tileRenderer.material.mainTexture  as Texture2D;
            bool[,] arrays = new bool[divider, divider];
            if (you != null && !you.isReadable)
            {
                you = GetReadableTexture(you);
            }

            if (you!=null)
            {
                int div = Mathf.RoundToInt((you.width *1f) / divider);
                int div2 = Mathf.RoundToInt(div / 2f);
                for (int x = 0; x < divider; x++)
                {
                    for (int y = 0; y < divider; y++)
                    {
                        // Samples every third pixel of each div×div cell.
                        arrays[x, y] = IsWaterQuad(you, x*div, y*div,div);
                    }
                }
            }

            return arrays;
        }


        /// <summary>
        /// Here divider is the cell size in pixels. The scan stops at the first match; with 32 it
        /// checks up to 11×11 pixels at offsets 0, 3, …, 30.
        /// </summary>
        public bool IsWaterQuad(Texture2D texture, int x, int y,int divider)
        {
            for (int i = 0; i < divider; i+=3)
            {
                for (int j = 0; j < divider; j+=3)
                {
                    if (IsWaterPixel(texture,x+i,y+j))
                    {
                        return true;   
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// True only when red is above 0.6 and both green and blue are below 0.4, on the 0..1
        /// scale. For example (0.8, 0.2, 0.1) counts and (0.8, 0.5, 0.1) does not.
        /// </summary>
        public bool IsWaterPixel(Texture2D texture, int x,int y)
        {
            Color color = texture.GetPixel(
                x,
                y)  ;

            if (color.r >0.6f && color.g < 0.4f && color.b < 0.4f)
            {
                return true;
            }

            return false;   
        }
        
        /// <summary>
        /// Returns a new readable ARGB32 copy made through a temporary RenderTexture; the source
        /// texture is left unchanged and the copy belongs to the caller.
        /// </summary>
        public Texture2D GetReadableTexture(Texture2D origin)
        {
            // blit the pixels on texture to the RenderTexture
            RenderTexture tmp = RenderTexture.GetTemporary(
                origin.width,
                origin.height,
                24,
                RenderTextureFormat.Default,
                RenderTextureReadWrite.Default);
            Graphics.Blit(origin, tmp);
            // backup the currently set RenderTexture
            RenderTexture previous = RenderTexture.active;
            // set the current RenderTexture to the temporary one we created
            RenderTexture.active = tmp;
            // create a new readable Texture2D to copy the pixels to it
            Texture2D myTexture2D = new Texture2D(origin.width, origin.height, TextureFormat.ARGB32, false);
            // copy the pixels from the RenderTexture to the new Texture
            myTexture2D.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
            myTexture2D.Apply();
            // reset the active RenderTexture
            RenderTexture.active = previous;
            // release the temporary RenderTexture
            RenderTexture.ReleaseTemporary(tmp);
            
            // "myTexture2D" now has the same pixels from "texture" and it's readable.
            return myTexture2D;
        }
    }
}
