/*
 * Triangulates a polygon given as an ordered vertex array by ear clipping in the XZ plane.
 * Triangulate walks the live index list for a corner that turns the right way and whose triangle
 * holds no other remaining vertex, emits that triangle and drops its middle vertex, until three
 * vertices remain; the helpers supply the orientation and containment tests.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.utilities.triangulation
{
    public class EarClipper
    {

        public static int[] Triangulate(Vector3[] points)
        {
            int n = points.Length;
            List<int> indices = new List<int>();

            for (int i = 0; i < n; ++i)
            {
                indices.Add(i);
            }

            int triCount = indices.Count;
            List<int> tris = new List<int>();

            // With fewer than three points no triangle can be formed, so the empty array is
            // returned.
            if (n < 3)
                return tris.ToArray();

            // Counts outer passes that clip no ear; it is reset on every clipped ear, and once it
            // drops below zero the loop stops and the first three remaining indices are emitted as
            // they are.
            int loop = 100;
            while (triCount > 3)
            {
                for (int i = 0; i < triCount; ++i)
                {
                    int i1 = indices[i];
                    int i2 = 0;
                    if (i < triCount - 1)
                        i2 = indices[i + 1];
                    else
                        i2 = indices[0];
                    int i3 = 0;
                    // Wraps past the end of the list: with five indices and i = 4, i + 2 - 5 = 1,
                    // so i3 is indices[1].
                    if (i < triCount - 2)
                        i3 = indices[i + 2];
                    else
                        i3 = indices[i + 2 - triCount];
                    // p1 is the middle vertex of the triple, so l1 and l3 are the two sides that
                    // meet there.
                    Vector3 p1 = points[i2];
                    Vector3 p2 = points[i1];
                    Vector3 p3 = points[i3];

                    float l1 = Vector3.Distance(p1, p2);
                    float l2 = Vector3.Distance(p2, p3);
                    float l3 = Vector3.Distance(p3, p1);
                    
                    // The negated law-of-cosines numerator makes this 180 minus the interior angle
                    // at the middle vertex, in degrees; the XZ orientation sign then gives it the
                    // turn direction.
                    float angle = Mathf.Acos((Mathf.Pow(l2, 2) - Mathf.Pow(l1, 2) - Mathf.Pow(l3, 2)) / (2 * l1 * l3)) * 180 / Mathf.PI;
                    angle *= Mathf.Sign(Sign(points[i1], points[i2], points[i3]));

                    // Only triples whose signed value is not positive are tried as ears, so the
                    // polygon's winding decides which corners qualify.
                    if (angle > 0)
                        continue;
                    bool valid = true;
                    for (int k = 0; k < triCount; ++k)
                    {
                        int vi = indices[k];
                        if (vi == i2 || vi == i1 || vi == i3)
                            continue;
                        if (IntersectsTriangle2(points[i1], points[i2], points[i3], points[vi]))
                        {
                            valid = false;
                            break;
                        }
                    }
                    if (valid)
                    {
                        tris.Add(i1);
                        tris.Add(i2);
                        tris.Add(i3);
                        // Removing the middle vertex clips the ear; the break restarts the scan
                        // from the first index with the shorter list.
                        indices.Remove(i2);
                        loop = 100;
                        triCount = indices.Count;
                        i--;
                        break;
                    }
                }
                loop--;
                if (loop < 0)
                    break;
            }
            // The three indices left form the final triangle; with exactly three input points this
            // gives 0, 1, 2.
            tris.Add(indices[0]);
            tris.Add(indices[1]);
            tris.Add(indices[2]);

            // Reversing the whole list flips each triangle's vertex order as well as the triangle
            // order, so three input points return 2, 1, 0.
            tris.Reverse();
            return tris.ToArray();
        }

        // Check whether P is inside the triangle ABC
        private static bool IntersectsTriangle(Vector3 A, Vector3 B, Vector3 C, Vector3 P)
        {
            bool ab = Sign(P,A,B) < 0.0f;
            bool bc = Sign(P, B, C) < 0.0f;
            bool ca = Sign(P, C, A) < 0.0f;

            // P counts as inside when it lies on the same side of all three edges, which accepts
            // either winding of ABC.
            return ((ab == bc) && (bc == ca));
        }

        private static float Sign(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            return (p1.x - p3.x) * (p2.z - p3.z) - (p2.x - p3.x) * (p1.z - p3.z);
        }

        // Check whether P is inside the triangle ABC
        private static bool IntersectsTriangle2(Vector3 A, Vector3 B, Vector3 C, Vector3 P)
        {
            // Each value is the XZ cross product of the vectors from P to the two ends of one
            // edge.
            float c1 = (A.x - P.x) * (B.z - P.z) - (B.x - P.x) * (A.z - P.z);
            float c2 = (B.x - P.x) * (C.z - P.z) - (C.x - P.x) * (B.z - P.z);
            float c3 = (C.x - P.x) * (A.z - P.z) - (A.x - P.x) * (C.z - P.z);

            return Sign(c1) == Sign(c2) && Sign(c2) == Sign(c3);
        }

        private static int Sign(float n)
        {
            // Gives 1 for positive n and -1 for negative n.
            return (int)(Mathf.Abs(n) / n);
        }
    }
}
