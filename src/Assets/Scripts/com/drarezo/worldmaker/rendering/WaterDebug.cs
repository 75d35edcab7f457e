/*
 * Builds on-demand debug visuals for the water data of one WaterDistrictPolygons instance: polygon
 * areas, coast points, beaches, labelled markers and river graphs. Each Toggle method builds its
 * objects on the first call and caches the root in a field. Later calls only flip that root's
 * active state, so the objects are created once and not rebuilt if the source data changes.
 * Polygon views go through SpawnPolygon and river views through the recursive SpawnRiverPart. The
 * point views place small spheres or cubes directly at the source coordinates.
 */
using com.drarezo.utilities.triangulation;
using com.drarezo.worldmaker.data;
using EPPZ.Geometry.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.com.drarezo.worldmaker.rendering
{
    public class WaterDebug
    {
        /// <summary>
        /// Source of every view; it is read only when a view is first built.
        /// </summary>
        private WaterDistrictPolygons waterDistrictPolygons;
        /// <summary>
        /// Root of the all-water polygon view; it stays null until ToggleAllWater first runs.
        /// </summary>
        public GameObject AllWaterObject { get; private set; }
        /// <summary>
        /// Holds the root built by ToggleDeepWater.
        /// </summary>
        private GameObject offsetPolygonObject;
        private GameObject coastPointsParent;
        private GameObject seasObject;
        /// <summary>
        /// Root of the cube markers built by TogglePOIMarkers.
        /// </summary>
        private GameObject poiPartner;
        private GameObject beachesParent;
        private GameObject addressesParent;
        private GameObject riversParent;

        public WaterDebug(WaterDistrictPolygons waterDistrictPolygons)
        {
            this.waterDistrictPolygons = waterDistrictPolygons;
        }

        public void ToggleAllWater()
        {
            if (AllWaterObject == null)
            {
                // The three polygon views use heights 0.001, 0.0011 and 0.00111, so the sea
                // polygon lies highest, deep water in the middle and all water lowest, and
                // overlapping areas stay at distinct heights.
                AllWaterObject = SpawnPolygon(waterDistrictPolygons.Water, new Color(0, 1, 0), 0.001f);
            }
            else
            {
                AllWaterObject.SetActive(!AllWaterObject.activeSelf);
            }
        }

        public void ToggleCoastPoints()
        {
            if (coastPointsParent == null)
            {
                // Every sphere is parented to this one root, so a single SetActive on it hides or
                // shows them all.
                coastPointsParent = new GameObject("coastpoints");
                foreach (var coastpoint in waterDistrictPolygons.WaterCoastPoints)
                {
                    GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphere.transform.position = coastpoint;
                    sphere.transform.parent = coastPointsParent.transform;
                    sphere.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                }
            }
            else
            {
                coastPointsParent.SetActive(!coastPointsParent.activeSelf);
            }
        }

        public void ToggleBeaches()
        {
            if (beachesParent == null)
            {
                beachesParent = new GameObject("beaches");
                foreach (OsmPOI poi in waterDistrictPolygons.Beaches)
                {
                    GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphere.transform.position = poi.GetPoint();
                    sphere.transform.parent = beachesParent.transform;
                    sphere.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    sphere.GetComponent<Renderer>().material.color = Color.yellow;
                }
            }
            else
            {
                beachesParent.SetActive(!beachesParent.activeSelf);
            }
        }

        public void ToggleWaterAddresses()
        {
            if (addressesParent == null)
            {
                addressesParent = new GameObject("addresses");
                // Reads the same PoiMarkers list as TogglePOIMarkers, but draws red spheres with a
                // text label under each.
                foreach (OsmPOI poi in waterDistrictPolygons.PoiMarkers)
                {
                    GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    sphere.transform.position = poi.GetPoint();
                    sphere.transform.parent = addressesParent.transform;
                    sphere.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    sphere.GetComponent<Renderer>().material.color = Color.red;

                    GameObject textGO = new GameObject("txt");
                    textGO.transform.parent = sphere.transform;
                    textGO.transform.position = sphere.transform.position;
                    // The 90° turn about X lays the label flat on the map, the same way
                    // SpawnPolygon lays its areas flat.
                    textGO.transform.rotation = Quaternion.Euler(90, 0, 0);


                    TextMesh textMesh = textGO.AddComponent<TextMesh>();
                    textMesh.characterSize = 0.03f;
                    textMesh.fontSize = 40;
                    // The label has four lines: "name:", the name, "type:", the type.
                    textMesh.text = "name: " + System.Environment.NewLine + poi.name + System.Environment.NewLine + "type: " + System.Environment.NewLine + poi.type;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                }
            }
            else
            {
                addressesParent.SetActive(!addressesParent.activeSelf);
            }
        }

        public void TogglePOIMarkers()
        {

            if (poiPartner == null)
            {
                poiPartner = new GameObject("poi");
                // One random colour is drawn per build, so all markers share it, and a new colour
                // appears only if the root is built again.
                Color color = Random.ColorHSV();
                foreach (OsmPOI poi in waterDistrictPolygons.PoiMarkers)
                {
                    GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    sphere.GetComponent<Renderer>().material.color = color;
                    sphere.transform.position = poi.GetPoint();
                    sphere.transform.parent = poiPartner.transform;
                    sphere.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                }
            }
            else
            {
                poiPartner.SetActive(!poiPartner.activeSelf);
            }
        }

        public void ToggleRivers()
        {
            if (riversParent == null)
            {
                riversParent = new GameObject("rivers");
                Color color = Color.magenta;

                foreach (var river in waterDistrictPolygons.Rivers)
                {
                    // A new visited list per river means a part shared by two rivers is drawn
                    // under each of them, while within one river each part is drawn once.
                    var spawned = new List<RiverPart>();
                    SpawnRiverPart(river.StartingPart, riversParent.transform, color, spawned);
                }
            }
            else
            {
                riversParent.SetActive(!riversParent.activeSelf);
            }
        }

        /// <summary>
        /// Walks the river graph depth-first from riverPart. It creates a GameObject named after
        /// the part's river under parent and puts a cube on each world coordinate. It then recurses
        /// into each next part not yet in spawned, nesting it under this part's object, so the
        /// hierarchy mirrors the traversal.
        /// </summary>
        public void SpawnRiverPart(RiverPart riverPart, Transform parent, Color myColor, List<RiverPart> spawned)
        {
            var go = new GameObject(riverPart.OsmRiver.name);
            go.transform.parent = parent;
            // The part is marked before recursing, so a loop in the graph leads back to a part
            // already in the list and stops instead of recursing forever.
            spawned.Add(riverPart);
            for (var i = 0; i < riverPart.OsmRiver.worldCoordinates.Length; i++)
            {
                GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
                sphere.GetComponent<Renderer>().material.color = myColor;
                sphere.transform.position = riverPart.OsmRiver.worldCoordinates[i];
                sphere.transform.parent = go.transform;
                // Cube size grows linearly along the coordinates, so their order is visible: with
                // 4 coordinates the scales are 0.1, 0.2, 0.3 and 0.4.
                var scale = ((i + 1f) / riverPart.OsmRiver.worldCoordinates.Length) * 0.4f;
                sphere.transform.localScale = new Vector3(scale, scale, scale);
            }

            foreach (var nextRiver in riverPart.NextRivers)
            {
                if (!spawned.Contains(nextRiver))
                {
                    SpawnRiverPart(nextRiver, go.transform, myColor, spawned);
                }

            }
        }

        public void ToggleDeepWater()
        {
            if (offsetPolygonObject == null)
            {
                offsetPolygonObject = SpawnPolygon(waterDistrictPolygons.DeepWater, new Color(1, 1, 0), 0.0011f);
            }
            else
            {
                offsetPolygonObject.SetActive(!offsetPolygonObject.activeSelf);
            }
        }

        public void ToggleSeaPolygon()
        {
            if (seasObject == null)
            {
                seasObject = SpawnPolygon(waterDistrictPolygons.SeaPolygon, new Color(1, 0, 0), 0.00111f);
            }
            else
            {
                seasObject.SetActive(!seasObject.activeSelf);
            }
        }

        /// <summary>
        /// Creates a flat, coloured mesh object for polygon at height alt. The object is turned 90°
        /// about X, given a MeshFilter and a Diffuse material, and set up with the EPPZ Polygon and
        /// Mesh components from the polygon. With spawnText, a label with the polygon's absolute
        /// area is placed on the mesh. It returns the root so callers can cache and toggle it.
        /// </summary>
        public GameObject SpawnPolygon(Polygon polygon, Color color, float alt, bool spawnText = true)
        {
            GameObject areaObject = new GameObject("area");
            areaObject.transform.rotation = Quaternion.Euler(90, 0, 0);
            areaObject.transform.position = new Vector3(0, alt, 0);

            MeshFilter meshFilter = areaObject.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = areaObject.AddComponent<MeshRenderer>();
            // Each call makes its own material, so the colour set here affects only this view.
            meshRenderer.material = new Material(Shader.Find("Diffuse"));
            meshRenderer.material.color = color;

            EPPZ.Geometry.Source.Polygon polygonScript = areaObject.AddComponent<EPPZ.Geometry.Source.Polygon>();
            polygonScript.Init(polygon);

            EPPZ.Geometry.Source.Mesh mesh = areaObject.AddComponent<EPPZ.Geometry.Source.Mesh>();

            if (spawnText)
            {
                GameObject textGO = new GameObject("txt");
                textGO.transform.parent = areaObject.transform;
                // Centres the label on the largest triangle of the mesh held by the filter.
                textGO.transform.position = GetCenterPoint(meshFilter.mesh);


                TextMesh textMesh = textGO.AddComponent<TextMesh>();
                textMesh.characterSize = 0.2f;
                // Font size scales with area through integer division: an area of 37.4 rounds to
                // 37 and gives size 18.
                textMesh.fontSize = Mathf.RoundToInt(polygon.absArea) / 2;
                textMesh.text = (polygon as Polygon).absArea.ToString("F2");
                textMesh.anchor = TextAnchor.MiddleCenter;
            }

            // The mesh is built in the XY plane; the object's 90° rotation around X already lays
            // it flat on the map, so the vertices get no further rotation.
            Quaternion rot = Quaternion.identity;
            Vector3 piv = Vector3.zero;
            List<Vector3> vertices = new List<Vector3>();
            foreach (Vector3 vertex in meshFilter.mesh.vertices)
            {
                vertices.Add(rot * (vertex - piv) + piv);
            }
            meshFilter.mesh.SetVertices(vertices);

            return areaObject;
        }

        /// <summary>
        /// Finds the mesh's largest triangle in the XY plane and returns its centre, a point that
        /// lies on the mesh itself.
        /// </summary>
        private Vector3 GetCenterPoint(Mesh mesh)
        {
            var start = TriUtils.FindBiggestTriangleXY(mesh);
            return TriUtils.MeshTriangleCenterXY(start[0], start[1], start[2]);
        }
    }
}
