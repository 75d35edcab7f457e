/*
 * Decides a closed polygon's winding from parallel coordinate arrays by summing an edge term over
 * every vertex pair.
 */
using UnityEngine;


namespace com.drarezo.utilities.math
{
    public class CCVorCV
    {
        // Determine whether a polygon is Clockwise or Counter-Clockwise
        public static bool IsCV(float[] lat, float[] lon)
        {
            var sum = 0.0f;
            for (int i = 0; i < lat.Length; i++)
            {
                var p1_x = lat[i];
                // The modulo wraps the last vertex back to the first, closing the polygon; lon
                // must be at least as long as lat.
                var p2_x = lat[(i + 1) % lat.Length];

                var p1_z = lon[i];
                var p2_z = lon[(i + 1) % lon.Length];
                sum += ( p2_x - p1_x ) * ( p2_z + p1_z );
            }
            // A strictly positive sum is reported as true.
            return sum > 0.0f;
        }
    }
}
