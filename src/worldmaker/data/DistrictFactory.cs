/*
 * Builds one district's scene objects and road data from its bounds. A caller either creates a new
 * district GameObject and runs Init, or wraps an existing district and area and runs
 * DistrictFactoryDrawBoundsLines. Init draws the border lines, builds the selection and rendered
 * polygons and spawns their meshes. The factory never adds to the road and POI lists itself; it
 * only trims them with RemoveUnconnectedPois and SetMaxConnectedSubgraph, and SetPois packs them
 * into an AreaPOI. InitDistrict comes last: it hands the POIs, the last spawned mesh object and a
 * center point to District.Init, so the polygons must already be spawned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.city;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.extensions;
using com.drarezo.utilities.math;
using com.drarezo.utilities.templates;
using com.drarezo.utilities.triangulation;
using com.drarezo.utilities.workshop;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities.workshop.mods;
using Polygon = EPPZ.Geometry.Model.Polygon;

namespace com.drarezo.worldmaker.data
{
    public class DistrictFactory<T> where T : District
    {
        public T District { get; private set; }

        public DistrictBounds DistrictBounds { get; private set; }

        /// <summary>
        /// The selection area gets an extra 0.2 curve simplification on top of the base one, so it
        /// is coarser than RenderedArea; it is used for the centroid test and passed on to
        /// District.Init.
        /// </summary>
        public Polygon SelectionArea { get; private set; }
        public Polygon RenderedArea { get; private set; }

        public List<OsmBuilding> Buildings { get; private set; }
        public List<OsmPOI> Pois { get; private set; }
        public List<OsmRoute> Highways { get; private set; }
        /// <summary>
        /// Throws when Highways is empty, as First() does on an empty sequence.
        /// </summary>
        public OsmRoute FirstNode => Highways.First();

        /// <summary>
        /// Tolerance passed to Math2d.RecursiveSimplification for every bounds ring in Init.
        /// </summary>
        public const float BASE_SIMPLIFICATION = 0.001f;
        /// <summary>
        /// Static, so it is shared by all factories; Init sets it and SpawnPolygon reads it, so a
        /// polygon spawned before any Init gets layer 0.
        /// </summary>
        private static int polygonLayer;
        /// <summary>
        /// Holds whatever SpawnPolygon spawned last; SpawnPolygons then points it at the
        /// render-area object when materials are given. GetCenterPoint and InitDistrict read it.
        /// </summary>
        private GameObject renderedPolygonGameObject;
        private GameObject mergedScenes;
        /// <summary>
        /// Null after the first constructor until SetPois runs; the second constructor starts it as
        /// an AreaPOI with null city data.
        /// </summary>
        private AreaPOI poi;
        /// <summary>
        /// Union-find nodes that Navigation.FindMaxConnectedSubgraph hands back in
        /// SetMaxConnectedSubgraph.
        /// </summary>
        private List<UnionFindNode> unionNodes;
        
        /// <summary>
        /// Creates a child GameObject named after the bounds id and adds the District component;
        /// DistrictBounds and both areas stay unset until Init runs.
        /// </summary>
        public DistrictFactory(DistrictBounds districtBounds, WorldMakerMaterials worldMakerTextures, Transform parent, bool testMode = false)
        {
            GameObject districtGameObject = new GameObject(districtBounds.id.ToString());
            districtGameObject.transform.parent = parent.transform;
            District = districtGameObject.AddComponent<T>();
            District.TestMode = testMode;
            Buildings = new List<OsmBuilding>();
            Pois = new List<OsmPOI>();
            Highways = new List<OsmRoute>();
        }

        private bool districtFactoryDrawBoundsLinesWas1 = true;
        /// <summary>
        /// Wraps an already built district: the selection area comes from renderArea with a zero
        /// offset, and no lists are created, so Buildings, Pois and Highways stay null.
        /// </summary>
        public DistrictFactory(T district, Polygon renderArea)
        {
            District = district;
            DistrictBounds = district.DistrictBounds;
            poi = new AreaPOI(null, 4f);
            RenderedArea = renderArea;
            SelectionArea = renderArea.SimplifiedAndRoundedOffsetPolygon(0);
        }


        private bool districtFactoryDrawBoundsLinesWas2 = false;
        /// <summary>
        /// Draws each ring of renderArea as a border line, then spawns a slightly shrunken stencil
        /// polygon without a district tag, then the selection and render polygons, and finally
        /// waits until the render mesh reports meshCreated. Between steps it compares Time.time
        /// with the last yield time and yields a frame once more than 1/60 s has passed.
        /// </summary>
        public IEnumerator DistrictFactoryDrawBoundsLines(T district, Polygon renderArea)
        {
            float timeLastFrame = UnityEngine.Time.time;
            districtFactoryDrawBoundsLinesWas2 = true;
            var worldMakerTextures = GameManager.instance.cityGameObject.waterMaterials;
            List<Polygon> allPolygons = renderArea.GetAllPolygons();
            foreach (Polygon polygon in allPolygons)
            {
                DrawBoundsLines(polygon.points.ToVector3ArrayXZ().ToList(), worldMakerTextures.tagMaterial, worldMakerTextures.boundaryColor, worldMakerTextures.boundaryWidth);
                if ((Time.time - timeLastFrame) > (1.0f / 60f))
                {
                    yield return null;
                    timeLastFrame = Time.time;
                }
            }
            if ((Time.time - timeLastFrame) > (1.0f / 60f))
            {
                yield return null;
                timeLastFrame = Time.time;
            }
            ResponceGameObject rgo = new ResponceGameObject();
            // The -0.02 offset pulls the stencil inward, and altitude 0 places it above the -0.1
            // default used by the other polygons.
            yield return SpawnPolygon(rgo, "stencil", renderArea.OffsetPolygon(-0.02f), worldMakerTextures.waterDistrictMaterial, null, false, 0f);
            if ((Time.time - timeLastFrame) > (1.0f / 60f))
            {
                yield return null;
                timeLastFrame = Time.time;
            }
            yield return SpawnPolygons(worldMakerTextures);
            if ((Time.time - timeLastFrame) > (1.0f / 60f))
            {
                yield return null;
                timeLastFrame = Time.time;
            }
            // Reads the object that SpawnPolygons left in renderedPolygonGameObject, which is the
            // render-area object when materials are present.
            EPPZ.Geometry.Source.Mesh mesh = renderedPolygonGameObject.GetComponent<EPPZ.Geometry.Source.Mesh>();
            yield return new WaitUntil(() => { return mesh.meshCreated; });
        }

        private bool spawnPolygonWas = false;

        /// <summary>
        /// bounds must hold at least one ring: ring 0 creates both areas and each later ring is
        /// added to them. Border lines are drawn for each ring unless materials are null or the dev
        /// config turns district bounds off.
        /// </summary>
        public IEnumerator Init(DistrictBounds districtBounds, WorldMakerMaterials worldMakerTextures)
        {
            polygonLayer = LayerMask.NameToLayer("DistrictArea");
            DistrictBounds = districtBounds;
            OsmPolygon[] bounds = districtBounds.bounds;
            var boundsPoints = Math2d.RecursiveSimplification(bounds[0].worldCoordinates, BASE_SIMPLIFICATION);
            if (worldMakerTextures != null && !com.drarezo.operator112.util.Config.instance.devConfig.cityGeometry.noDistrictBounds) DrawBoundsLines(boundsPoints.ToList(), worldMakerTextures.tagMaterial, worldMakerTextures.boundaryColor, worldMakerTextures.boundaryWidth);
            SelectionArea = Polygon.PolygonWithPointList(Math2d.SimplifyCurvePoints(boundsPoints.ToVector2ArrayWithoutY().ToList(), 0.2f));
            RenderedArea = Polygon.PolygonWithPointList(boundsPoints.ToVector2ArrayWithoutY().ToList());
            for (int i = 1; i < bounds.Length; i++)
            {
                boundsPoints = Math2d.RecursiveSimplification(bounds[i].worldCoordinates, BASE_SIMPLIFICATION);
                if (worldMakerTextures != null && !com.drarezo.operator112.util.Config.instance.devConfig.cityGeometry.noDistrictBounds) DrawBoundsLines(boundsPoints.ToList(), worldMakerTextures.tagMaterial, worldMakerTextures.boundaryColor, worldMakerTextures.boundaryWidth);
                SelectionArea.AddPolygon(Polygon.PolygonWithPointList(Math2d.SimplifyCurvePoints(boundsPoints.ToVector2ArrayWithoutY().ToList(), 0.2f)));
                RenderedArea.AddPolygon(Polygon.PolygonWithPointList(boundsPoints.ToVector2ArrayWithoutY().ToList()));
            }
            yield return SpawnPolygons(worldMakerTextures);
        }

        /// <summary>
        /// The untextured selection polygon is spawned in every case. With materials, the render
        /// polygon is also spawned, kept as renderedPolygonGameObject, moved to the SelectBox layer
        /// and hidden. Border colors are copied only when materials exist, and line width then
        /// follows the game camera's height.
        /// </summary>
        private IEnumerator SpawnPolygons(WorldMakerMaterials worldMakerTextures)
        {
            ResponceGameObject rgo = new ResponceGameObject();
            yield return SpawnPolygon(rgo, "area", SelectionArea, null, null);
            if (worldMakerTextures != null)
            {
                ResponceGameObject rgo2 = new ResponceGameObject();
                yield return SpawnPolygon(rgo2, "render-area", RenderedArea, worldMakerTextures.areaSelectionMaterial, worldMakerTextures.areaDefaultColor);
                renderedPolygonGameObject = rgo2.go;
                renderedPolygonGameObject.layer = LayerMask.NameToLayer("SelectBox");
                renderedPolygonGameObject.GetComponent<MeshRenderer>().enabled = false;
            }
            if (worldMakerTextures != null)
            {
                District.selectedBoarderColor = worldMakerTextures.boundarySelectionColor;
                District.defaultBoarderColor = worldMakerTextures.boundaryColor;
            }
            District.ChangeLineWidth(CameraManager.instance.GameCamera.transform.position.y);
            District.ChangeBorderColor();
        }

        /// <summary>
        /// Returns the factory so the call can be chained.
        /// </summary>
        public DistrictFactory<T> InitPreviewTexture(Camera cam)
        {
            District.RenderPreviewTexture(cam);
            return this;
        }

        /// <summary>
        /// Uses the centroid of all selection rings when it falls inside the selection area. For a
        /// C-shaped ring the centroid can land in the gap; in that case the center of the largest
        /// triangle of the rendered mesh is used instead.
        /// </summary>
        private Vector3 GetCenterPoint()
        {
            var centerPoint = EPPZ.Geometry.Geometry.CentroidOfPolygons(SelectionArea.GetAllPolygons().ToArray()).ToVector3WithoutY();
            if (SelectionArea.ContainsPoint(centerPoint.ToVector2WithoutY()))
            {
                return centerPoint;
            }
            var biggestTrianglePoints = TriUtils.FindBiggestTriangleXY(renderedPolygonGameObject.GetComponent<MeshFilter>().mesh);
            return TriUtils.MeshTriangleCenterXY(biggestTrianglePoints[0], biggestTrianglePoints[1], biggestTrianglePoints[2]);
        }

        /// <summary>
        /// A null material skips drawing. Width is clamped to at least 0.2, and the first point is
        /// appended so the loop closes; this changes the passed list, which callers build fresh
        /// with ToList.
        /// </summary>
        private void DrawBoundsLines(List<Vector3> points, Material material, Color color, float width)
        {
            if (material == null) return;
            width = Mathf.Max(width, 0.2f);
            points.Add(points[0]);
            // Instantiate gives each line its own material copy, so setting its color does not
            // change the shared asset.
            var line = new VectorLine("bounds", points, width, LineType.Continuous, Joins.Weld) {
                material = GameObject.Instantiate(material),
                color = color
            };

            line.Draw3D();
            line.rectTransform.SetParent(District.transform);
            line.layer = LayerMask.NameToLayer("Bloomable");
            // Registers the line's renderer in the district's borderRenderers list.
            District.borderRenderers.Add(line.rectTransform.GetComponent<MeshRenderer>());
        }

        /// <summary>
        /// Coroutines cannot return values, so the created object is handed back through rGo; it
        /// also overwrites renderedPolygonGameObject.
        /// </summary>
        private IEnumerator SpawnPolygon(
            ResponceGameObject rGo,
            string name,
            Polygon area,
            Material mat, Color? color,
            bool addDistrictTag = true,
            float alt = -0.1f
        )
        {
            spawnPolygonWas = true;
            
            GameObject go = null;
            if (Singleton<Config>.instance.devConfig.optimizationConfig.giveNameForGameObjectInCity)
            {
                go = new GameObject(name);
            }
            else
            {
                go = new GameObject(string.Empty);
            }
            go.transform.parent = District.transform;
            go.transform.position = new Vector3(0, alt, 0);
            // Rotating 90 degrees about X lays the polygon, built in XY from the X and Z of world
            // points, flat on the ground; alt sets its height.
            go.transform.rotation = Quaternion.Euler(90, 0, 0);
            go.layer = polygonLayer;
            MeshFilter filter = go.AddComponent<MeshFilter>();
            EPPZ.Geometry.Source.Polygon polygon = go.AddComponent<EPPZ.Geometry.Source.Polygon>();
            polygon.Init(area);
            EPPZ.Geometry.Source.Mesh mesh = go.AddComponent<EPPZ.Geometry.Source.Mesh>();
            mesh.endStartAddMeshColider = true;
            MeshRenderer ren = go.AddComponent<MeshRenderer>();
            // Without a material the renderer stays bare, and a color is only applied together
            // with a material. Reading ren.material gives this renderer its own instance before
            // the color is set.
            if (mat != null)
            {
                ren.material = mat;
                if (color.HasValue)
                {
                    ren.material.SetColor(com.drarezo.worldmaker.data.District.SHADER_COLOR_PROP, color.Value);
                }
                ren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                ren.receiveShadows = false;
            }
            // The stencil passes false here, so it has no DistrictTag and gets no district click
            // handling.
            if (addDistrictTag)
            {
                DistrictTag dTag = go.AddComponent<DistrictTag>();
                dTag.Init(District); 
            }

            rGo.go = go;

            renderedPolygonGameObject = go;
            // Waits one frame before the caller resumes.
            yield return null;
        }

        /// <summary>
        /// Keeps only the buildings and POIs whose grid index from Math2d.GetPlaneIndex is a key of
        /// mapIndexes; the route lists stored in the map are not read.
        /// </summary>
        public void RemoveUnconnectedPois(Dictionary<int, List<OsmRoute>> mapIndexes)
        {
            Buildings = Buildings.Where(b => mapIndexes.ContainsKey(Math2d.GetPlaneIndex(b.GetPoint()))).ToList();
            Pois = Pois.Where(p => mapIndexes.ContainsKey(Math2d.GetPlaneIndex(p.GetPoint()))).ToList();
        }

        //returns unconnected segments
        public List<OsmRoute> SetMaxConnectedSubgraph()
        {
            // A district with no roads is an error here, not an empty result; the message adds the
            // bounds id when it is known.
            if (Highways.Count == 0)
            {
                var message = "SetMaxConnectedSubgraph District without roads";
                if (DistrictBounds != null) message += "DistrictBounds.id=" + DistrictBounds.id.ToString();
                throw new System.Exception(message);
            }

            // Item1 becomes the new Highways and is tagged with this district's id, and Item2 goes
            // back to the caller.
            Tuple<List<OsmRoute>, List<OsmRoute>> pair = Navigation.FindMaxConnectedSubgraph(Highways, out unionNodes);
            List<OsmRoute> connected = pair.Item1;
            List<OsmRoute> unconnected = pair.Item2;
            Highways = connected;
            AssignDistrictToRoads();
            return unconnected;
        }

        /// <summary>
        /// Snapshots the current lists into arrays, so call it after the lists are trimmed; later
        /// list changes do not reach the AreaPOI.
        /// </summary>
        public void SetPois(float quadSize)
        {
            CityData cityData = new CityData
            {
                buildings = Buildings.ToArray(),
                poi = Pois.ToArray(),
                highways = Highways.ToArray()
            };
            poi = new AreaPOI(cityData, quadSize);
            poi.Init(DistrictBounds.id);
        }

        public void SpawnPois()
        {
            // Does nothing when no AreaPOI exists yet.
            if (poi != null) poi.SpawnPois(District.transform);
        }

        public void AssignDistrictToRoads()
        {
            // Requires DistrictBounds; each road in Highways gets its id.
            Highways.ForEach(h => h.districtId = DistrictBounds.id);
        }

        public void InitDistrict()
        {
            // An entry in IncidentsOverrides for this id replaces the bounds' popularities. A
            // spawned rendered polygon is needed, since GetCenterPoint may read its mesh.
            if (IncidentsOverrides.districtsPopularities.ContainsKey(DistrictBounds.id))
                DistrictBounds.popularities = IncidentsOverrides.districtsPopularities[DistrictBounds.id];
            District.Init(DistrictBounds, poi, renderedPolygonGameObject, GetCenterPoint(), SelectionArea);
        }

        public IObjectOnMap[] GetUnitsStations()
        {
            return poi.GetUnitsStations();
        }

        public AreaPOI GetAreaPOI()
        {
            return poi;
        }
        /// <summary>
        /// Mutable box that carries SpawnPolygon's GameObject out of the coroutine.
        /// </summary>
        public class ResponceGameObject
        {
            public GameObject go;
        }
    }
}
