/*
 * Roof builders that append roof vertices and triangle indices to the caller's lists. Flat and
 * Gabled number their indices from zero, so they fit only when the vertex list starts empty.
 * FlatByDtSweep numbers its new vertices from the list's current count. Dome instead places a
 * scaled prefab, which getDomeRoof loads once and caches.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.utilities.triangulation;
using UnityEngine;
using com.drarezo.utilities.math;
using com.drarezo.worldmaker.data;
using Poly2Tri;

namespace com.drarezo.worldmaker.builder {
    public class Roofs {

		private static GameObject roofDomePrefab;
        public static GameObject getDomeRoof() {
            // The prefab is loaded on first request and reused afterwards.
            if(roofDomePrefab == null) {
                roofDomePrefab = Resources.Load<GameObject>("Models/RoofDome");
            }
            return roofDomePrefab;
        }

        public static bool Flat(OsmPolygon build, List<Vector3> outer, List<List<Vector3>> holes, List<int> indices, List<Vector3> vertices) {
		    
            // build.tri is copied unchanged with no index offset; when it is null, the joined
            // vertices have already been appended before false is returned.
            join(outer, holes, vertices);
		    if (build.tri != null) {
                indices.AddRange(build.tri);
                return true;
            } else {
                return false;
            }
        }
        public static bool FlatByDtSweep(OsmPolygon build, List<Vector3> outer, List<List<Vector3>> holes, List<int> indices, List<Vector3> vertices) {
            
            join(outer, holes, vertices);
            // sample.y, the first outer point's height, becomes the height of every vertex the
            // sweep produces.
            var sample=outer[0];
            var p_outer = new List<PolygonPoint>();
            for (int i=0; i<outer.Count; i++) {
                // Triangulates in the x–z plane. Outer points carry their list index and hole
                // points carry 0.
                p_outer.Add(new PolygonPoint(outer[i].x, outer[i].z, i));
            }

            var poly = new Poly2Tri.Polygon(p_outer);

            if (build.holes != null) {
                foreach (var hole in holes) {
                    var h_list = new List<PolygonPoint>();
                    foreach (var p in hole) { 
                        h_list.Add(new PolygonPoint(p.x, p.z, 0));
                    }
                    var hole_poly = new Poly2Tri.Polygon(h_list);
                    poly.AddHole(hole_poly);
                }
            }

            var tcx = new Poly2Tri.DTSweepContext();
            tcx.PrepareTriangulation(poly);
            try {
                Poly2Tri.DTSweep.Triangulate(tcx);
                var tris = poly.Triangles;
                List<int> ii2 = new List<int>();
                var point2index=new Dictionary<TriangulationPoint, int>();
                // Each distinct TriangulationPoint gets one new vertex, numbered from the list's
                // current count, and the dictionary reuses that vertex for later triangles.
                foreach (DelaunayTriangle t in tris) {
                    for(int i=0;i<3;i++)
                        if(!point2index.ContainsKey(t.Points[i])) {
                            TriangulationPoint p=t.Points[i];
                            point2index[p]=vertices.Count();
                            vertices.Add(new Vector3((float)p.X, sample.y, (float)p.Y));
                        }
                    // Corners are written in 0, 2, 1 order, which reverses the winding the sweep
                    // produced.
                    ii2.Add(point2index[t.Points[0]]);
                    ii2.Add(point2index[t.Points[2]]);
                    ii2.Add(point2index[t.Points[1]]);
                 }
                indices.AddRange(ii2);
                 return true;
            } catch (System.Exception e) {
                Debug.LogError(e);
                return false;
            }
        }
        public static bool FlatByEarclipper(OsmPolygon build, List<Vector3> outer, List<List<Vector3>> holes, List<int> indices, List<Vector3> vertices) {            
            // Holes are ignored here; only the outer ring is triangulated.
            join(outer, new List<List<Vector3>>(), vertices);
	        // The whole vertex list is reversed before ear clipping, and the index array is
	        // reversed afterwards. That flips both the triangle order and each triangle's winding:
	        // [0,1,2,3,4,5] becomes [5,4,3,2,1,0], that is (5,4,3) and (2,1,0).
	        vertices.Reverse();
            int[] tris = EarClipper.Triangulate(vertices.ToArray());
	        indices.AddRange(tris.Reverse());
            return true;
    }

        public static bool Pyramidal(OsmPolygon build, List<Vector3> outer, List<List<Vector3>> holes, List<int> indices, List<Vector3> vertices) {

            vertices.AddRange(outer);
            // GetCenter averages x and z and takes the lowest y, so the apex sits 0.01 above the
            // lowest outline point.
            Vector3 mid = Utils.GetCenter(vertices);
            mid += new Vector3(0, 0.01f, 0);

            // Each step joins edge (i, i+1) to the apex, whose index is the vertex count before
            // mid is added.
            for (int i = 0; i <= vertices.Count; i++) {
                indices.Add((i + 1) % vertices.Count);
                indices.Add(i);
                indices.Add(vertices.Count);
            }
            vertices.Add(mid);

            return true;
        }

        public static bool Gabled(OsmPolygon build, List<Vector3> outer, List<List<Vector3>> holes, List<int> indices, List<Vector3> vertices) {
            // Finds the longest edge; on a tie the first one wins because the comparison is
            // strict.
            float dist = 0;
            int index = 0;
            for(int i = 0; i < outer.Count; ++i) {
                var s = outer[i];
                var e = outer[(i+1)%outer.Count];
                var v = e - s;
                var len=v.magnitude;
                if(len>dist) {
                    dist=len;
                    index=i;
                }
            }

            // a and b end the longest edge, and c and d are the next two corners. front is the
            // midpoint of b–c and back the midpoint of a–d, both raised 0.05. For a rectangle
            // whose longest edge is at index 0, the ridge runs from the middle of edge 1–2 to the
            // middle of edge 3–0, parallel to the long sides.
            var a= outer[index];
            var b= outer[(index+1)%outer.Count];
            var c= outer[(index+2)%outer.Count];
            var d= outer[(index+3)%outer.Count];

            var front=(b+c)*0.5f+new Vector3(0, 0.05f, 0);
            var back=(a+d)*0.5f+new Vector3(0, 0.05f, 0);

            vertices.AddRange(outer);
            vertices.Add(front);
            vertices.Add(back);


            // front is stored at index outer.Count and back at outer.Count+1; these two triangles
            // form the slope over c–d.
            indices.Add((index + 3) % outer.Count);
            indices.Add((index + 2) % outer.Count);
            indices.Add(outer.Count + 1);
            indices.Add(outer.Count);
            indices.Add(outer.Count + 1);
            indices.Add((index + 2) % outer.Count);

            // These two triangles form the slope over a–b.
            indices.Add((index + 1) % outer.Count);
            indices.Add(index % outer.Count);
            indices.Add(outer.Count + 1);
            indices.Add(outer.Count + 1);
            indices.Add(outer.Count);
            indices.Add((index + 1) % outer.Count);

            // End triangle over edge b–c, rising to front.
            indices.Add((index + 2) % outer.Count);
            indices.Add((index + 1) % outer.Count);
            indices.Add(outer.Count);

            // Fans the remaining corners, from d round to a, onto back. For a four-corner outline
            // this is the single end triangle (a, d, back).
            for(int i = 0; i < outer.Count - 3; ++i) {
                int j = (index + 3 + i) % outer.Count;
                indices.Add((j + 1) % outer.Count);
                indices.Add(j);
                indices.Add(outer.Count + 1);
            }

            return true;
        }
        public static void Dome(OsmPolygon build, GameObject obj) {
            // The dome sits at the outline center at the first node's altitude. Its uniform scale
            // is the shortest distance from that center to any edge, times a fixed factor.
            Vector3 start = build.worldCoordinates[0];
            float altitude = start.y;
            float shortestDist = float.MaxValue;
            Vector3 center = build.GetPoint();
            center.y=altitude;
            for(int i = 0; i < build.worldCoordinates.Length; i++) {
                Vector3 wallStart = build.worldCoordinates[i];
                Vector3 wallEnd = build.worldCoordinates[(i + 1) % build.worldCoordinates.Length];
                // Edge ends are leveled to the same altitude so only horizontal distance counts.
                wallStart.y=wallEnd.y=altitude;
                Vector3 l = center - Math3d.ProjectPointOnLineSegment(wallStart, wallEnd, center);
                shortestDist = Mathf.Min(shortestDist, l.magnitude * 24.4f / 0.2524086f);
            }
            GameObject domePrefab=Roofs.getDomeRoof();
            GameObject go = GameObject.Instantiate(domePrefab); 
            go.transform.position = center;
            go.transform.localScale = new Vector3(shortestDist, shortestDist, shortestDist);
            // Passing true keeps the world placement given above when attaching the dome to obj.
            go.transform.SetParent(obj.transform, true);
        }

        private static void join(List<Vector3> outer,List<List<Vector3>> holes,List<Vector3> vertices) {
            vertices.AddRange(outer);
            // Holes follow the outer ring in list order, so hole vertex indices start at the outer
            // count.
            holes.ForEach((List<Vector3> h) => {
                vertices.AddRange(h);
            });
        }

        public static bool IsDome(string roofShape) {
            if(string.IsNullOrEmpty(roofShape)) return false;
            // The comparison ignores case through ToLower; null or empty means no dome.
            return roofShape.ToLower() == "dome";
        }
    }
}
