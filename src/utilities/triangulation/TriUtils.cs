/*
 * Helpers for triangle meshes measured in the XY plane: one scans every triangle of a mesh for the
 * largest projected area, the other averages three points into a single position.
 */
using UnityEngine;
namespace com.drarezo.utilities.triangulation
{
    public static class TriUtils
    {
        public static Vector3[] FindBiggestTriangleXY(Mesh mesh)
        {
            Vector3[] verts = mesh.vertices;
            int[] tris = mesh.triangles;
            Vector3[] biggestTri = new Vector3[3];

            float biggestArea = 0;

            for (int i = 0; i < tris.Length; i+=3) {
                Vector3 p1 = verts[tris[i]];
                Vector3 p2 = verts[tris[i + 1]];
                Vector3 p3 = verts[tris[i + 2]];

                Vector3 cross = Vector3.Cross(p1 - p2, p1 - p3);

                // Half the absolute z of the edge cross product is the area of the triangle
                // projected onto XY, so depth differences do not count.
                float area = Mathf.Abs(cross.z) * 0.5f;

                // Strict comparison keeps the first of equal-area triangles; if none has positive
                // area the result stays three zero vectors.
                if (area > biggestArea) {
                    biggestTri[0] = p1;
                    biggestTri[1] = p2;
                    biggestTri[2] = p3;

                    biggestArea = area;
                }
            }

            return biggestTri;
        }

        public static Vector3 MeshTriangleCenterXY(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // The average y is stored in z and y is set to 0.
            return new Vector3((p1.x + p2.x + p3.x) / 3, 0, (p1.y + p2.y + p3.y) / 3);
        }
    }
}
