/*
 * Traffic display modes; CONGESTION is the default zero value.
 */
namespace com.drarezo.worldmaker.data.traffic {
    public enum TrafficDisplayMode {
        CONGESTION,
        LIMIT_UTILIZATION,
        BASE_ATTRACTION,
        BASE_EMISSION,
        EFFECTIVE_ATTRACTION
    }
}
