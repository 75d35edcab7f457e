/*
 * Turns a mapped building outline into one mesh in coordinates local to its center. GenerateMesh
 * shifts the outer ring around the center and levels it at roof height. It then asks Roofs for
 * roof triangles according to the Config roof type and adds walls from that height down to altZero
 * for the outer ring and each hole. The static vertex and index lists are cleared at the start of
 * each call and copied out with ToArray into the PreparedMesh. Config is set up with chained
 * setters.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using com.drarezo.worldmaker.data;
using com.drarezo.utilities.geo;
using com.drarezo.utilities.triangulation;
using com.drarezo.utilities.math;

using Poly2Tri;

namespace com.drarezo.worldmaker.builder {
    /// <summary>
    /// Class to generate a mesh using a list of Vector3 as vertices starting at 0 starting poin, constructing a shape around that and adding a height + maximum height
    /// </summary>
    public class Polygons {

        /// <summary>
        /// These buffers are shared by every call of GenerateMesh and makeWall, so each call
        /// overwrites what the previous one left.
        /// </summary>
        static List<Vector3> points2 = new List<Vector3>();
        static List<int> indices2 = new List<int>();
        static List<Vector2> uv2 = new List<Vector2>();
        static List<Vector3> pointsOuter = new List<Vector3>();
        static List<int> indicesWall = new List<int>();

        public enum RoofType {
            NONE,
            FLAT,
            PYRAMID,
            GAMBLED,
            DOME
        }
        public static PreparedMesh GenerateMesh(OsmPolygon build, IPosMapper posMapper, Config config) {
            var ret = new List<PreparedMesh>();
            uv2.Clear();

            pointsOuter.Clear();
            pointsOuter.AddRange(build.worldCoordinates);

            // center takes x and z from GetPoint but its height from the first node mapped at
            // altitude 0, so local y values are measured from that level.
            Vector3 zeroAltitude=posMapper.toUnitySpace(build.y[0],build.x[0],0f );
            Vector3 center = build.GetPoint();
            center.y = zeroAltitude.y;

            var wallTop=pointsOuter[0]-center;
            // wallTop.y is the first node's height and wallBottom.y is the height of
            // config.altZero at the same spot, both relative to center; their difference is the
            // wall height.
            var wallBottom= posMapper.toUnitySpace(build.y[0],build.x[0], config.altZero)-center;
            var wallHeight = wallTop.y-wallBottom.y;

            // Move mesh vertices to center
            for(int i=0; i<pointsOuter.Count; i++) {
                pointsOuter[i] -= center;
                // Sets every outer point to the first point's height, giving a level roof ring.
                // For example, a point at local y 3.2 with wallTop.y 5 gets 1.8 added and ends at
                // 5.
                pointsOuter[i] += new Vector3(0f, wallTop.y - pointsOuter[i].y);
            }

            var pointsHoles = new List<List<Vector3>>();

            if(build.holes != null) {
                foreach(OsmShape ring in build.holes) {
                    // Hole points are only shifted to the center, not leveled.
                    Vector3 localCenter(Vector3 p) => p - center;
                    pointsHoles.Add(ring.worldCoordinates.Select(localCenter).ToList());
                }
            }

            points2.Clear();
            indices2.Clear();

            // For FLAT the stored triangulation is tried first. Without one, an outline without
            // holes goes to the ear clipper and one with holes goes to the sweep triangulator.
            // NONE and DOME add no roof triangles here.
            if(config.roofType == RoofType.FLAT) {
                if(!Roofs.Flat(build, pointsOuter, pointsHoles, indices2, points2)){
                    if(build.holes==null || build.holes.Length==0) {
                        Roofs.FlatByEarclipper(build, pointsOuter, pointsHoles, indices2, points2);
                    } else {
                        Roofs.FlatByDtSweep(build, pointsOuter, pointsHoles, indices2, points2);
                    }
                }
            } else if(config.roofType == RoofType.PYRAMID) {
                Roofs.Pyramidal(build, pointsOuter, pointsHoles, indices2, points2);
            } else if(config.roofType == RoofType.GAMBLED) {
                Roofs.Gabled(build, pointsOuter, pointsHoles, indices2, points2);
            }

            // Walls are added only when the roof is above altZero, first for the outer ring and
            // then for each hole ring.
            if(wallHeight > 0.0f) {
                makeWall(build, posMapper, wallTop.y, config.altZero, points2, indices2, center, config.twoSidedWalls);
            }

            if(wallHeight > 0.0f) {
                if(build.holes != null) {
                    foreach(OsmShape ring in build.holes) {
                        makeWall(ring, posMapper, wallTop.y, config.altZero, points2, indices2, center, config.twoSidedWalls);
                    }
                }
            }

            // uv2 is passed for both UV arrays, and center is handed on with the local vertex
            // data.
            PreparedMesh mesh = PreparedMesh.CreateFromArrays(
                points2.ToArray(), uv2.ToArray(), uv2.ToArray(), indices2.ToArray(), "defaultNameBuilding",
                "test", new DoubleVector3(0, 0, 1), center
            );
            return mesh;
        }


        /// <summary>
        /// Appends one wall band for a ring: n top vertices at absRoofAlt, then n bottom vertices
        /// mapped at altZero. Top i is at wallPointStart+i and bottom i at wallPointStart+n+i,
        /// where n is the count of y entries; the indices assume it equals the worldCoordinates
        /// count.
        /// </summary>
        private static void makeWall(OsmShape build, IPosMapper posMapper, float absRoofAlt, float altZero, List<Vector3> points2, List<int> indices2, Vector3 center, bool twoSided) {
            int wallPointStart = points2.Count;
            indicesWall.Clear();
            // Capacities are reserved up front: 6 indices per edge, or 12 when both faces are
            // built.
            points2.Capacity=points2.Count+build.worldCoordinates.Length+build.y.Length;
            if(twoSided) {
                indicesWall.Capacity=indicesWall.Count+6*2*build.y.Length;
            } else {
                indicesWall.Capacity=indicesWall.Count+6*build.y.Length;
            }

            for(int i = 0; i < build.worldCoordinates.Length; ++i) {
                Vector3 local = build.worldCoordinates[i]-center;
                local.y = absRoofAlt;
                points2.Add(local);
            }
            for(int i = 0; i < build.y.Length; ++i) {                
                Vector3 local = posMapper.toUnitySpace(build.y[i], build.x[i], altZero)-center;
                points2.Add(local);
            }

            for(int i = 0; i < build.y.Length; ++i) {

                // Each edge i gets two triangles, (top i, top i+1, bottom i) and (bottom i+1,
                // bottom i, top i+1), wrapping at the last edge. With n = 4 and start 10, edge 3
                // gives (13, 10, 17) and (14, 17, 10).
                indicesWall.Add(i+wallPointStart);
                indicesWall.Add((i+1)%build.y.Length+wallPointStart);
                indicesWall.Add(i+build.y.Length+wallPointStart);

                indicesWall.Add((i+1)%build.y.Length+build.y.Length+wallPointStart);
                indicesWall.Add(i+build.y.Length+wallPointStart);
                indicesWall.Add((i+1)%build.y.Length+wallPointStart);

                if(twoSided) {
                    // The same two triangles with reversed winding, so the wall shows from both
                    // sides.
                    indicesWall.Add(i+wallPointStart);
                    indicesWall.Add(i+build.y.Length+wallPointStart);
                    indicesWall.Add((i+1)%build.y.Length+wallPointStart);

                    indicesWall.Add((i+1)%build.y.Length+build.y.Length+wallPointStart);
                    indicesWall.Add((i+1)%build.y.Length+wallPointStart);
                    indicesWall.Add(i+build.y.Length+wallPointStart);
                }
            }
             indices2.AddRange(indicesWall);
        }


        /// <summary>
        /// Builder-style options. Before any setter is called, altZero is 0, twoSidedWalls is false
        /// and roofType is FLAT.
        /// </summary>
        public class Config {

            public float altZero {
                get; private set;
            }

            public bool twoSidedWalls {
                get; private set;
            }

            public RoofType roofType {
                get; private set;
            }

            public Config() {
                roofType = RoofType.FLAT;
            }

            public Config setAltZero(float v) {
                this.altZero = v;
                return this;
            }

            public Config setTwoSidedWalls(bool v) {
                this.twoSidedWalls = v;

                return this;
            }

            public Config setRoofType(RoofType v) {
                this.roofType = v;
                return this;
            }
        }
    }
}
