/*
 * Configures and creates one map tile. A fluent builder gathers tile coordinates, grid offsets,
 * zoom, style, quad size, cache flags and optional camera, bundle and workshop sources. Build then
 * turns them into a positioned quad GameObject carrying a CityTileMaterial, which is handed the
 * builder itself through Set. Setters return the builder for chaining, and Build must come last
 * because it is what resolves GeoTile.
 */
using System.IO;
using System.Collections.Generic;
using com.drarezo.operator112.cameras;
using UnityEngine;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.debug;
using com.drarezo.operator112.util;

namespace com.drarezo.worldmaker.builder
{
    public class CityTileBuilder
    {
        // z racji skali ka?dy layer wyje?d?a o 1 cm.
        private const float LAYERS_DISTANCE = 0.001f;
        /// <summary>
        /// The height of top-level tiles; a child tile instead sits LAYERS_DISTANCE above its
        /// parent's world height.
        /// </summary>
        private const float BASE_POSITION = -0.005f;

        /// <summary>
        /// Tile indices passed to GeoTiling.tileForXY; Ix and Iy are the separate grid position
        /// used for world placement.
        /// </summary>
        private long tx;
        private long ty;
        /// <summary>
        /// Defaults are read from CityTileMap.ZOOM and config when the builder is created, and the
        /// setters can override them.
        /// </summary>
        private int zoom = CityTileMap.ZOOM;
        private TileStyle tileStyle;
        private float quadSize = Config.instance.devConfig.cityGeometry.quadSize;
        private Transform parent;
        /// <summary>
        /// Stays 1 unless AsChildTile changes it; in Build it only scales the half-quad offset.
        /// </summary>
        private float scale = 1;
        private bool skipCache = Config.instance.devConfig.webService.skipCache;
        private bool skipBuiltin = Config.instance.devConfig.webService.skipBuiltin;

        public GeoTile GeoTile { get; private set; }
        public bool IsChildTile { get; private set; }
        public int MapWidth { get; private set; }
        public int MapHeight { get; private set; }
        public int Division { get; private set; }
        public float Ix { get; private set; }
        public float Iy { get; private set; }
        public MapDownloader MapDownloader { get; private set; }
        public MapCamera MapCamera { get; private set; }
        public AssetBundle MapBundle { get; private set; }
        public List<DirectoryInfo> WorkshopMaps { get; private set; }

        public TileStyle TileStyle
        {
            get
            {
                return tileStyle;
            }
        }

        public float QuadSize
        {
            get
            {
                return quadSize;
            }
        }

        public float Scale
        {
            get
            {
                return scale;
            }
        }

        public bool SkipCache
        {
            get
            {
                return skipCache;
            }
        }

        public bool SkipBuiltin
        {
            get
            {
                return skipBuiltin;
            }
        }

        public CityTileBuilder(Transform parent, long tx, long ty, float ix, float iy, MapDownloader mapDownloader)
        {
            this.parent = parent;
            this.tx = tx;
            this.ty = ty;
            this.Ix = ix;
            this.Iy = iy;
            this.MapDownloader = mapDownloader;
        }

        public CityTileBuilder SetZoom(int zoom)
        {
            this.zoom = zoom;
            return this;
        }

        public CityTileBuilder SetTileStyle(TileStyle tileStyle)
        {
            this.tileStyle = tileStyle;
            return this;
        }

        /// <summary>
        /// Both flags are always set together.
        /// </summary>
        public CityTileBuilder SetSkipCache(bool skipCache, bool skipBuiltin)
        {
            this.skipCache = skipCache;
            this.skipBuiltin = skipBuiltin;
            return this;
        }

        public CityTileBuilder SetQuadSize(float quadSize)
        {
            this.quadSize = quadSize;
            return this;
        }

        public CityTileBuilder SetCameraListener(MapCamera mapCamera)
        {
            this.MapCamera = mapCamera;
            return this;
        }

        public CityTileBuilder SetMapBundle(AssetBundle mapBundle)
        {
            this.MapBundle = mapBundle;
            return this;
        }

        public CityTileBuilder SetWorkshopMaps(List<DirectoryInfo> workshopMaps)
        {
            this.WorkshopMaps = workshopMaps;
            return this;
        }

        /// <summary>
        /// Marks the tile as a child, which changes its scale and height in Build.
        /// </summary>
        public CityTileBuilder AsChildTile(float scale)
        {
            IsChildTile = true;
            this.scale = scale;
            return this;
        }

        /// <summary>
        /// GeoTile is assigned here, so it is null before Build runs. The quad is parented with
        /// worldPositionStays false. A child tile gets local scale 0.5, half its parent, at the
        /// parent's height plus 0.001; a top-level tile gets quadSize and sits at -0.005.
        /// </summary>
        public CityTileMaterial Build()
        {

            GeoTiling gt = new GeoTiling();
            this.GeoTile = gt.tileForXY(tx, ty, zoom);
            GameObject quadGameObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
            if (Config.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity)
                quadGameObject.name = "tile-" + tx + "-" + ty + "-" + zoom;
            quadGameObject.transform.SetParent(parent, false);
            quadGameObject.isStatic = true;

            float zLayer;
            if (IsChildTile)
            {
                quadGameObject.transform.localScale = new Vector3(0.5f, 0.5f, 1);
                zLayer = parent.position.y + LAYERS_DISTANCE;
            }
            else
            {
                quadGameObject.transform.localScale = new Vector3(quadSize, quadSize, 1);
                zLayer = BASE_POSITION;
            }
            // Centres the quad in its grid cell, with Z negated so that rows grow toward negative
            // Z. For example, Ix 2, Iy 3, quadSize 10 and scale 1 give (25, y, -35).
            quadGameObject.transform.position = new Vector3(Ix * quadSize + 0.5f * quadSize * scale, zLayer, -Iy * quadSize - 0.5f * quadSize * scale);

            CityTileMaterial cityTileMaterial = quadGameObject.AddComponent<CityTileMaterial>();
            cityTileMaterial.Set(this);

            return cityTileMaterial;
        }
    }
}
