/*
 * Converts latitude, longitude and altitude in meters to Unity positions, and Unity positions to
 * 2D world coordinates.
 */
using UnityEngine;

namespace com.drarezo.utilities.geo {
    public interface IPosMapper {
        Vector3 toUnitySpace(float lat, float lon, float altMeters);
        Vector2 ToWorldSpace(Vector3 position);
    }
}
