/*
 * Kinds of on-site items, valued 0 to 21 in declaration order. NOT_SET is first, so any field left
 * unassigned reads as NOT_SET.
 */
namespace com.drarezo.operator112.gamelogic.onsite {
    public enum OnsiteItemType {
        NOT_SET,
        SUSPECT_FIGHTING,
        SUSPECT_IN_CHAINS,
        SUSPECT_IN_TRANSPORT,
        SUSPECT,
        INJURED,
        INJURED_HEAVY,
        INJURED_UNSTABLE,
        DYING,
        INJURED_TO_HOSPITAL,
        INJURED_IN_TRANSPORT,
        FIRE,
        TECH,
        DEAD,
        SEARCH,
        WORK_POLICE,
        WORK_MEDICAL,
        WAYPOINT,
        BOMB,
        TALL,
        ONSITE_SEARCH,
        FIRE_UNPUT,

    }
}
