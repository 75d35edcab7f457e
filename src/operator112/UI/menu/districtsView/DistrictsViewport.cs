/*
 * Builds the 3D map for the districts view as coroutines: a grid of map tiles covering the
 * districts' bounding box plus a margin, then one filled mesh and one set of outlines per
 * district, each under a DistrictDataTag. Init must run first, since it supplies the panel and the
 * layer numbers used by every spawned object. SpawnAreas replaces any earlier map under a new
 * root. It sets up the viewport camera, yields while tiles and districts are built in time slices,
 * and finally returns the tags through the CoroutineResponse. DestroyAreas and OnDestroy remove
 * the root or hide the camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.math;
using com.drarezo.utilities.templates;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.builder;
using com.drarezo.worldmaker.data;
using Vectrosity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.drarezo.operator112.UI.menu.districtsView
{
    public class DistrictsViewport : Viewport
    {
        /// <summary>
        /// Margin in the same metre units as the bbox, added on every side before choosing which
        /// tiles to load.
        /// </summary>
        public const int MAP_OFFSET = 20000;
        /// <summary>
        /// Longest stretch a spawning loop runs before yielding a frame.
        /// </summary>
        public const float FREE_FRAME_TIME = 0.02f; //dev memo: 0.02f > 50 fps
        
        [SerializeField] private Material lineMaterial;
        [SerializeField] private Material initialLineMaterial;
        [SerializeField] private Material foregroundMaterial;
        [SerializeField] private RuntimeAnimatorController districtAnimationController;
        [SerializeField] private int zoom = 11;
        [SerializeField] private float quadSize = 4; 
        [SerializeField] private float lineWidth = 30; 
        [SerializeField] private float cameraHeight = 7; 
        [SerializeField] private float textureScale = 4;
        [SerializeField] private float simplifyEpsylon = 0.1f;
        [SerializeField] private float polygonsOffset = 0.05f;
        [SerializeField] private float linesOffset = 0.1f;

        /// <summary>
        /// Parent of everything SpawnAreas creates; destroying it removes tiles, meshes, lines and
        /// tags in one call.
        /// </summary>
        private Transform root;
        /// <summary>
        /// Tile counts across and down, set in SpawnAreas and passed to the camera.
        /// </summary>
        private int gridW, gridH;
        private DistrictsViewPanel panel;
        private DistrictsViewportCamera viewportCamera;

        public int ViewportLayer { get; private set; }
        public int BloomLayer { get; private set; }
        
        public float QuadSize => quadSize;
        
        public void Init(DistrictsViewPanel panel)
        {
            this.panel = panel;
            ViewportLayer = LayerMask.NameToLayer("ViewportOnly");
            BloomLayer = LayerMask.NameToLayer("ViewportBloomable");
        }

        public IEnumerator SpawnAreas(DistrictsData districtsData, CoroutineResponse<List<DistrictDataTag>> result)
        {
            // A second call replaces the earlier map instead of stacking a new one on top of it.
            if (root != null)
            {
                Destroy(root.gameObject);
            }

            root = new GameObject("PlayableAreas").transform;

            var geoTiling = new GeoTiling();
            // Makes sure bbox is set before it is read on the next lines.
            CreateDefaultBbox(districtsData);
            
            //constants from world maker for zoom = 11
            GeoTile topLeftTile = geoTiling.tileForLatLon(MercatorProjection.metersToLat(districtsData.bbox.yMax + MAP_OFFSET), MercatorProjection.metersToLon(districtsData.bbox.xMin - MAP_OFFSET), zoom);
            // The top-left tile comes from the largest y and smallest x, the bottom-right tile
            // from the smallest y and largest x, each pushed outward by MAP_OFFSET.
            GeoTile botRightTile = geoTiling.tileForLatLon(MercatorProjection.metersToLat(districtsData.bbox.yMin - MAP_OFFSET), MercatorProjection.metersToLon(districtsData.bbox.xMax + MAP_OFFSET), zoom);
            
            // Tile indices are inclusive, hence the + 1: tiles 1100 to 1103 give a width of 4.
            gridW = (int) (botRightTile.tx - topLeftTile.tx + 1);
            gridH = (int) (botRightTile.ty - topLeftTile.ty + 1);

            // Positions are mapped relative to the top-left tile, the same tile the grid in
            // SpawnTiles starts from.
            WebMercatorMapper posMapper = new WebMercatorMapper(-topLeftTile.my, topLeftTile.mx, zoom, quadSize);
            WorldCoordinatesCreator coordCreator = new WorldCoordinatesCreator();
            
            InitCamera(posMapper.WorldBboxToUnityBbox(districtsData.bbox));
            // All tiles are built, over as many frames as needed, before any district geometry is
            // converted.
            yield return SpawnTiles(topLeftTile, gridW, gridH);

            List<DistrictDataTag> tags = new List<DistrictDataTag>();
            Vector3 center = Vector3.zero;
            foreach (var district in districtsData.areas)
            {
                foreach (var polygon in district.bounds)
                {
                    coordCreator.createWorldCoordinates(polygon, 0, posMapper);
                }

                center += GetBoundsCenter(district);
            }

            // Mean of the per-district centres; it is the reference point for the animation value
            // below.
            center /= districtsData.areas.Length;

            // When present, initial bounds are drawn only as outlines, with their own material, at
            // twice the height offset and twice the width of district lines.
            if (!districtsData.initialBounds.IsNullOrEmpty())
            {
                foreach (var polygon in districtsData.initialBounds)
                {
                    coordCreator.createWorldCoordinates(polygon, 0, posMapper);
                }

                List<List<Vector2>> initialPoints = new List<List<Vector2>>();
                foreach (var polygon in districtsData.initialBounds)
                {
                    DrawBoundsLines(polygon.worldCoordinates.ToVector2ArrayWithoutY().ToList().SimplifyCurvePoints(simplifyEpsylon).ToVector3ArrayXZ(
                        linesOffset * 2)
                        .ToList(), initialLineMaterial, root, lineWidth * 2);
                }
            }

            float timer = Time.realtimeSinceStartup;
            float sqrkmAll = 0f;
            float roadsAll = 0f;
            // Totals over all areas are handed to every tag.
            foreach (var district in districtsData.areas)
            {
                sqrkmAll += district.sqrKm;
                roadsAll += district.roads;
            }
            
            foreach (var area in districtsData.areas)
            {
                List<List<Vector2>> points = new List<List<Vector2>>();
                foreach (var polygon in area.bounds)
                {
                    points.Add(polygon.worldCoordinates.ToVector2ArrayWithoutY().ToList().SimplifyCurvePoints(simplifyEpsylon));
                }

                var parent = CreateTag(area, sqrkmAll, roadsAll);
                tags.Add(parent);
                SpawnPolygon(points, parent);
                SpawnLines(points, parent);

                var len = (GetBoundsCenter(area) - center).magnitude;
                // Districts farther from the mean centre get a larger value: a distance of 16
                // gives 1 + 16/8 = 3.
                parent.InitAnimation(districtAnimationController, 1 + len /8);

                // Yields once more than FREE_FRAME_TIME has passed since the last yield, so large
                // district sets spread over several frames.
                if (Time.realtimeSinceStartup - timer > FREE_FRAME_TIME)
                {
                    yield return null;
                    timer = Time.realtimeSinceStartup;
                }
            }
            
            // Set only after the loop, so the caller reads the tags once the coroutine has
            // finished.
            result.responseObject = tags;
        }

        /// <summary>
        /// Unweighted average of the polygon centres; worldCoordinates must already be filled, and
        /// the area needs at least one polygon.
        /// </summary>
        private Vector3 GetBoundsCenter(DistrictBounds area)
        {
            Vector3 center = Vector3.zero;
            foreach (var polygon in area.bounds)
            {
                center += Utils.GetCenter(polygon.worldCoordinates);
            }

            return center / area.bounds.Length;
        }

        private void InitCamera(Bbox districtsBbox)
        {
            viewportCamera = DistrictsViewportCamera.InitCamera(this, gridW, gridH, quadSize, panel, districtsBbox);
        }

        private IEnumerator SpawnTiles(GeoTile startTile, int w, int h)
        {
            GraphicDownloader mapDownloader = new GraphicDownloader(TileStyle.Operator112_Shader);

            GameObject gridParent = new GameObject("tileGrid");
            // Same rotation as the district meshes get in SpawnPolygon.
            gridParent.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
            gridParent.transform.parent = root;
            float timer = Time.realtimeSinceStartup;
            
            for (int ix = 0; ix < w; ix++)
            {
                for (int iy = 0; iy < h; iy++)
                {
                    long tx = startTile.tx + ix;
                    long ty = startTile.ty + iy;

                    CreateSimpleTile(tx, ty, ix, iy, mapDownloader, gridParent.transform);

                    if (Time.realtimeSinceStartup - timer > FREE_FRAME_TIME)
                    {
                        yield return null;
                        timer = Time.realtimeSinceStartup;
                    }
                }
            }
            
            // Applied after the loop so every tile built inside it gets the viewport layer.
            gridParent.transform.SetLayerRecursively(ViewportLayer);
        }
    
        private void CreateSimpleTile(long tx, long ty, int ix, int iy, GraphicDownloader mapDownloader, Transform parent)
        {
            var tileBuilder = new CityTileBuilder(parent, tx, ty, ix, iy, mapDownloader)
                .SetTileStyle(mapDownloader.tileStyle)
                .SetZoom(zoom)
                .SetQuadSize(quadSize);
            
            tileBuilder.Build();
        }

        private DistrictDataTag CreateTag(DistrictBounds area, float _sqrkmAll, float _roadsAll)
        {
            var g = new GameObject(area.Name);
            DistrictDataTag title = g.AddComponent<DistrictDataTag>();
            title.transform.parent = root;
            title.Init(area, panel, _sqrkmAll, _roadsAll);
            return title;
        }

        private void SpawnPolygon(List<List<Vector2>> points, DistrictDataTag parent)
        {
            // The first point list becomes the main polygon and each further list is added to it.
            EPPZ.Geometry.Model.Polygon polygon = EPPZ.Geometry.Model.Polygon.PolygonWithPoints(points[0].ToArray());
            for (int i = 1; i < points.Count; i++)
            {
                polygon.AddPolygon(EPPZ.Geometry.Model.Polygon.PolygonWithPoints(points[i].ToArray()));
            }

            GameObject go = new GameObject("area");
            go.transform.parent = parent.transform;
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            // polygonsOffset lifts the fill above the tiles; with the default values (0.05 and
            // 0.1) the outlines sit above the fills.
            go.transform.position = new Vector3(0, polygonsOffset, 0);
            go.layer = ViewportLayer;
            var meshFilter = go.AddComponent<MeshFilter>();
            var meshRenderer = go.AddComponent<MeshRenderer>();
            var meshSource = go.AddComponent<EPPZ.Geometry.Source.Polygon>();
            meshSource.Init(polygon);
            var mesh = go.AddComponent<EPPZ.Geometry.Source.Mesh>();
            mesh.endStartAddMeshColider = true;
            parent.SetPolygon(meshRenderer, polygon);
        }

        private void SpawnLines(List<List<Vector2>> points, DistrictDataTag parent)
        {
            // Each polygon of a district gets its own outline, and each outline is registered on
            // the tag.
            foreach (var curvePoints in points)
            {
                var vectorLine = DrawBoundsLines(curvePoints.ToVector3ArrayXZ(linesOffset).ToList(), lineMaterial, parent.transform, lineWidth);
                parent.SetBoundary(vectorLine);
            }
        }

        private VectorLine DrawBoundsLines(List<Vector3> points, Material material, Transform parent, float width)
        {
            points = points.RecursiveSimplification(0.001f);
            
            // Appending the first point closes the outline into a loop.
            points.Add(points[0]);
            VectorLine hospitalLine = new VectorLine("bounds", points, width, LineType.Continuous, Joins.Fill);
            hospitalLine.material = material;
            hospitalLine.texture = material.mainTexture;
            var mat = hospitalLine.material;
            hospitalLine.Draw3D();
            hospitalLine.rectTransform.SetParent(parent);
            // Outlines go on the bloom layer, while tiles and fills use the viewport layer.
            hospitalLine.layer = BloomLayer;
            return hospitalLine;
        }

        public void DestroyAreas()
        {
            // The camera is hidden only when a map exists; viewportCamera is assigned in
            // SpawnAreas after root is created.
            if (root != null)
            {
                Destroy(root.gameObject);
                viewportCamera.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (viewportCamera != null)
            {
                viewportCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Leaves an existing bbox untouched; otherwise takes the union of all area boxes. It reads
        /// areas[0], so it needs at least one area.
        /// </summary>
        public static void CreateDefaultBbox(DistrictsData districtsData)
        {
            if (districtsData.bbox != null)
            {
                return;
            }

            float xMin = districtsData.areas[0].bbox.xMin;
            float xMax = districtsData.areas[0].bbox.xMax;
            float yMin = districtsData.areas[0].bbox.yMin;
            float yMax = districtsData.areas[0].bbox.yMax;
            for (int i = 1; i < districtsData.areas.Length; i++)
            {
                if (districtsData.areas[i].bbox.xMin < xMin)
                    xMin = districtsData.areas[i].bbox.xMin;
                if (districtsData.areas[i].bbox.xMax > xMax)
                    xMax = districtsData.areas[i].bbox.xMax;
                if (districtsData.areas[i].bbox.yMin < yMin)
                    yMin = districtsData.areas[i].bbox.yMin;
                if (districtsData.areas[i].bbox.yMax > yMax)
                    yMax = districtsData.areas[i].bbox.yMax;
            }
            

            // The union is widened on every side: areas spanning x 0 to 5000 give xMin -10000 and
            // xMax 15000.
            int defaultOffset = 10000;
            districtsData.bbox = new Bbox
            {
                xMin = xMin - defaultOffset,
                xMax = xMax + defaultOffset,
                yMin = yMin - defaultOffset,
                yMax = yMax + defaultOffset
            };
        }
    }
}
