/*
 * Turns a way's world coordinates into a flat ribbon mesh and flags highways whose ends fall
 * outside a tile range. GenerateMesh fills three static lists shared by all calls and builds one
 * quad per segment. It then shifts the vertices by a computed center and welds neighbouring quads
 * at each interior point. Finally it copies the lists into a PreparedMesh. MarkBoundaryHighways
 * checks only the first and last coordinates of each route against the tiles' mx/my bounds.
 */
using UnityEngine;
using System.Collections.Generic;
using com.drarezo.worldmaker.data;
using com.drarezo.utilities.math;

using System.Linq;
using com.drarezo.utilities;

namespace com.drarezo.worldmaker.builder
{
    public class Ways
    {
        /// <summary>
        /// Scales segment length into the V texture coordinate: a segment 2 units long with vScale
        /// 1 advances V by 10.
        /// </summary>
        private static float LENGTH_SCALING_FACTOR = 5f;

        /// <summary>
        /// Scratch buffers reused by every GenerateMesh call; each call clears them first, and the
        /// mesh receives ToArray copies, so it does not hold the lists themselves.
        /// </summary>
        private static List<Vector3> vertexes = new List<Vector3>();
        private static List<int> indices = new List<int>();
        private static List<Vector2> uv2 = new List<Vector2>();
        /// <summary>
        /// Offset applied on each side of the centreline; with startX 0 and endX 1 the ribbon spans
        /// -w to +w, a full width of 2w.
        /// </summary>
        public const float DEFAULT_WIDTH = 0.005f;

        public static PreparedMesh GenerateMesh(OsmLine way, string name, float w = DEFAULT_WIDTH, float startX = 0, float endX = 1, float vScale = 1, float uScale = 1)
        {
            
            // A single point has no segment to extrude, so no mesh is produced.
            if (way.worldCoordinates.Length < 2)
            {
                return null;
            }
            float IterationLength = way.lengthM / MetricUnits.METERS_PER_UNIT * LENGTH_SCALING_FACTOR;
            float TextureLength = 1f;
            List<Vector3> points = new List<Vector3>();
            points.AddRange(way.worldCoordinates);
            vertexes.Clear();
            indices.Clear();
            uv2.Clear();
            // Capacity is reserved at four vertices and six indices per point, which covers the
            // n-1 segments actually emitted.
            if (vertexes.Capacity < points.Count * 4)
                vertexes.Capacity = points.Count * 4;
            if (indices.Capacity < points.Count * 6)
                indices.Capacity = points.Count * 6;
            if (uv2.Capacity < points.Count * 4)
                uv2.Capacity = points.Count * 4;
            float prevSign = CalculateSign(points[0], points[1]);
            float z = 0;
            // Maps the 0..1 range onto -1..1 across the ribbon; startX 0.5 and endX 1 give
            // worldStart 0 and worldEnd 1, so only the half from the centreline to the +offset
            // side is covered.
            float worldStart = -1 + startX * 2;
            float worldEnd = -1 + endX * 2;
            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector3 p = points[i], q = points[i + 1];
                Vector3 direction = q - p;
                // Calculate perpendicular vector
                Vector3 offsetBase = new Vector3(-direction.z, 0, direction.x);
                // The perpendicular ignores direction.y, so width stays horizontal on slopes;
                // duplicate consecutive points give a zero direction, which Unity normalises to
                // zero, collapsing that quad.
                offsetBase.Normalize();
                Vector3 offset = offsetBase * w;
                Vector3 ab = q - p;
                float vLength = ab.magnitude * LENGTH_SCALING_FACTOR * vScale * TextureLength;
                vertexes.Add(p + worldStart * offset);
                vertexes.Add(p + worldEnd * offset);
                vertexes.Add(q + worldStart * offset);
                vertexes.Add(q + worldEnd * offset);
                // Quad vertices are start-a, start-b, end-a, end-b; triangles (0,1,2) and (3,2,1)
                // share the 1-2 diagonal with matching winding.
                indices.Add(4 * i + 0);
                indices.Add(4 * i + 1);
                indices.Add(4 * i + 2);
                indices.Add(4 * i + 3);
                indices.Add(4 * i + 2);
                indices.Add(4 * i + 1);
                // U is fixed per side by prevSign, which comes from the first segment only; V
                // accumulates along the way so the texture continues across points.
                uv2.Add(new Vector2(prevSign * uScale, z));
                uv2.Add(new Vector2((1 - prevSign) * uScale, z));
                uv2.Add(new Vector2(prevSign * uScale, z + vLength));
                uv2.Add(new Vector2((1 - prevSign) * uScale, z + vLength));
                z += vLength;
            }
            Vector3 center = Utils.GetCenter(vertexes);
            for (int i=0;i< vertexes.Count;i++)
            {
                vertexes[i] = vertexes[i] - center;
            }

            // At each interior point i, the end pair of segment i-1 (4i-2, 4i-1) and the start
            // pair of segment i (4i, 4i+1) are replaced by their midpoints, closing the gap or
            // overlap at the bend; for i=1, vertices 2 and 4 merge, as do 3 and 5.
            for (int i = 1; i < points.Count - 1; i++)
            {
                Vector3 v10 = vertexes[4 * i - 2];
                Vector3 v11 = vertexes[4 * i - 1];
                Vector3 v20 = vertexes[4 * i - 0];
                Vector3 v21 = vertexes[4 * i + 1];
                Vector3 middle0 = (v10 + v20) * 0.5f;
                Vector3 middle1 = (v11 + v21) * 0.5f;

                vertexes[4 * i + 0] = middle0;
                vertexes[4 * i + 1] = middle1;

                vertexes[4 * i - 2] = middle0;
                vertexes[4 * i - 1] = middle1;
            }

            PreparedMesh m = PreparedMesh.CreateFromArraysFast (vertexes.ToArray (), uv2.ToArray (), uv2.ToArray(), indices.ToArray (), new DoubleVector3(0, 0, 1),center);               
            return m;
        }

        /// <summary>
        /// Determines on which side of the way the texture starts
        /// </summary>
        /// <returns>Returns 0 or 1 depending on orientation</returns>
        /// <param name="v1">First</param>
        /// <param name="v2">Second</param>
        private static float CalculateSign(Vector3 v1, Vector3 v2) {
            Vector3 vectorDifference = v1 - v2;
            vectorDifference.y = 0;
            Vector3 leftPointingNormal = new Vector3(-vectorDifference.z, 0, vectorDifference.x);

            return Vector3.Cross(vectorDifference, leftPointingNormal).y > 0 ? 0 : 1;
        }

        private static bool InsideTiles(GeoTile start, GeoTile end, OsmRoute way)
        {
            // Only the route's endpoints are tested, so intermediate points may leave the tiles
            // without changing the result.
            return InsideTiles(start, end, way.x.First(), way.y.First()) && InsideTiles(start, end, way.x.Last(), way.y.Last());
        }

        private static bool InsideTiles(GeoTile start, GeoTile end, float x, float y)
        {
            // Bounds are strict, so a point exactly on an edge counts as outside; y is negated
            // before comparing with my.
            if (x <= start.mx || end.mx <= x)
            {
                return false;
            }
            if (-y <= start.my || end.my <= -y)
            {
                return false;
            }
            return true;
        }

        public static void MarkBoundaryHighways(GeoTile startTile, GeoTile endTile, CityData data)
        {
            // Routes are only ever set to boundary here, never cleared.
            foreach (OsmRoute way in data.highways.Where(way => !InsideTiles(startTile, endTile, way)))
            {
                way.boundary = true;
            }
        }
    }
}
