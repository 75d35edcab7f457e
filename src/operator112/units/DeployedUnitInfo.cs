/*
 * Plain data holder tying a deployed unit to its parent POI, POI type, OsmPOI and POIObject.
 */
using com.drarezo.utilities;
using com.drarezo.worldmaker;
using com.drarezo.worldmaker.data;
namespace com.drarezo.operator112.units
{
    public class DeployedUnitInfo
    {
        public Unit unit;

        public POI poiParent;

        public PoiType type;

        public OsmPOI poi;

        public POIObject obj;
    }
}
