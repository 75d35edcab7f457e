/*
 * Holds a point of interest's position, road and address; the shared UNKNOWN instance marks an
 * unresolved location.
 */
using com.drarezo.utilities;
using UnityEngine;

namespace com.drarezo.worldmaker.data
{
    public class PoiInfo
    {
        public Vector3 position;
        public NavConnection road;
        public string address;

        public bool unknown;
        public static PoiInfo UNKNOWN = new PoiInfo() { position = Vector3.zero, unknown = true};

    }
}
