/*
 * Traffic levels, from JAM at zero through to UNOCCUPIED at 4.
 */
namespace com.drarezo.worldmaker.data.traffic {
    public enum TrafficLevel {
        JAM,
        CONGESTED,
        FREE_FLOW,
        HIGHWAY,
        UNOCCUPIED
    }
}
