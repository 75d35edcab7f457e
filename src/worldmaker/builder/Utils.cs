/*
 * Small geometry helpers over point sets. The three GetCenter overloads do the same work for
 * different collection types: they average all points, then replace y with the lowest y found.
 * GetAABB returns the bounding rectangle over x and y.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.worldmaker.builder {
    /// <summary>
    /// Utils class for quick stuff
    /// </summary>
    public class Utils {
        /// <summary>
        /// basically the quick stats of 1/(n) * sum( x(i) );
        /// 
        /// there is a better way to calculate the center => centroid of polygon, but for our purpose this methodology should suffice
        /// </summary>
        public static Vector3 GetCenter(IEnumerable<Vector3> vertexes) {
            // Example: (0,2,0), (4,1,0) and (2,5,6) sum to (6,8,6) and divide by 3 to (2, 2.67,
            // 2); y then becomes 1, giving (2,1,2). On empty input n is 0, so x and z come out NaN
            // and y stays float.MaxValue.
            Vector3 center = new Vector3(0, 0, 0);
            float lowestY = float.MaxValue;
            int n = 0;
            foreach(Vector3 v in vertexes) {
                center += v;
                lowestY = Mathf.Min(v.y, lowestY);
                n++;
            }
            Vector3 finalCenter = center / (float)(n);
            finalCenter.y = lowestY;
            return finalCenter;
        }
        /// <summary>
        /// Array version of the same average with the lowest y.
        /// </summary>
        public static Vector3 GetCenter(Vector3[] vertexes) {
            Vector3 center = new Vector3(0, 0, 0);
            float lowestY = float.MaxValue;
            int n = 0;
            for(int i = 0; i < vertexes.Length; ++i) {
                center += vertexes[i];
                lowestY = Mathf.Min(vertexes[i].y, lowestY);
                n++;
            }
            Vector3 finalCenter = center / (float)(n);
            finalCenter.y = lowestY;
            return finalCenter;
        }
        /// <summary>
        /// List version of the same average with the lowest y.
        /// </summary>
        public static Vector3 GetCenter(List<Vector3> vertexes) {
            Vector3 center = new Vector3(0, 0, 0);
            float lowestY = float.MaxValue;
            int n = 0;
            for(int i = 0; i < vertexes.Count; ++i) {
                center += vertexes[i];
                lowestY = Mathf.Min(vertexes[i].y, lowestY);
                n++;
            }
            Vector3 finalCenter = center / (float)(n);
            finalCenter.y = lowestY;
            return finalCenter;
        }

        /// <summary>
        /// Bounds use x and y and ignore z. float.MinValue is the most negative float, so the first
        /// point sets every bound. Empty input leaves a Rect at float.MaxValue with an infinite
        /// negative size.
        /// </summary>
        public static Rect GetAABB(IEnumerable<Vector3> vertexes) {
            float miny = float.MaxValue;
            float maxy = float.MinValue;
            float minx = float.MaxValue;
            float maxx = float.MinValue;
            foreach(Vector3 v in vertexes) {
                minx = Mathf.Min(minx, v.x);
                maxx = Mathf.Max(maxx, v.x);
                miny = Mathf.Min(miny, v.y);
                maxy = Mathf.Max(maxy, v.y);                
            }

            return new Rect(minx, miny, maxx - minx, maxy - miny);
        }
    }    

}
